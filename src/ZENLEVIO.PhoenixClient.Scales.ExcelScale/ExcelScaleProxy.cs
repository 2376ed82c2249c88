/*
 * A process-wide singleton that drives a serial scale. TryConnect opens the port at 9600 baud, 8
 * data bits, no parity and one stop bit, and attaches the receive handler. Incoming bytes are
 * queued and fed one at a time into a ReceivingDataFrame. Each completed frame raises a private
 * event whose handler decodes six ASCII digits and a two-byte unit, then raises WeightChanged if
 * the reading is within the limit. Commands go out as STX, ASCII text and ETX under a separate
 * send lock, so TryConnect must succeed before any Cmd method is called; Disconnect detaches the
 * handler and closes the port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.IO.Ports;
using ZENLEVIO.PhoenixClient.Scales.Interfaces;
using ZENLEVIO.PhoenixClient.Common.Interfaces;

namespace ZENLEVIO.PhoenixClient.Scales.ExcelScale
{
    #region class ExcelScaleProxy

    /// <summary>
    /// Implements IScale and IExelScaleCommands partly explicitly, so the same name GetWeight means
    /// "return a Weight" on one interface and "send a P request" on the other.
    /// </summary>
    internal class ExcelScaleProxy : IScale, IUsbSerialDevice, IUsbDevice, IExelScaleCommands
    {
        #region Members
        #region Data Members

        // Events
        public event EventHandler<ScaleWeightChangedEventArgs> WeightChanged;
        /// <summary>
        /// Only the constructor subscribes to this, so every completed frame is decoded
        /// synchronously on the serial worker thread while the receive lock is held.
        /// </summary>
        private event EventHandler<ReceivingDataFrameEventArgs> NewDataFrameReceived;

        // Senden/Empfangen
        private const byte STX = 0x02;
        private const byte ETX = 0x03;

        // Singleton
        private static readonly ExcelScaleProxy sm_Instance;

        // Weight Limits
        private const byte MAX_WEIGHT_IN_POUNDS = 70;
        private static readonly Weight sm_ExcelScaleMaxWeight;

        // Communication Parameters
        private string m_PortName;
        private SerialPort m_SerialPort;

        // ReceivingDataFrame & byte queue
        private readonly Queue<byte> m_InternalByteQueue;
        private ReceivingDataFrame m_CurrentFrame;

        // Synchronization
        private readonly Object m_SynchronizeReceivingLock;
        private readonly Object m_SynchronizeSendingLock;

        #endregion // Data Members
        #region Constructor

        static ExcelScaleProxy()
        {
            // This has to exist before the instance is built, because the private constructor sets
            // its value and unit.
            sm_ExcelScaleMaxWeight = new Weight();

            sm_Instance = new ExcelScaleProxy();
        }

        private ExcelScaleProxy()
        {
            // Stored as a whole number of tenths of an ounce (70 lb) and compared against every
            // decoded reading; readings above it never raise WeightChanged.
            sm_ExcelScaleMaxWeight.Value = 11200;
            sm_ExcelScaleMaxWeight.Unit = EWeightUnits.Unit_Tenth_Ounce;

            m_SynchronizeReceivingLock = new Object();
            m_SynchronizeSendingLock = new Object();

            // The partly filled frame survives between DataReceived events, so a frame split
            // across two reads is still assembled in order.
            m_CurrentFrame = new ReceivingDataFrame();

            m_InternalByteQueue = new Queue<byte>();

            // OnNewDataFrame received, analyse the data and update weight
            this.NewDataFrameReceived += OnExcelScaleNewDataFrameReceived;
        }

        void OnExcelScaleNewDataFrameReceived(object sender, ReceivingDataFrameEventArgs e)
        {
            this.AnalyseReceivedDataFrame(e.ReceivedDataFrame);
        }

        #endregion // Constructor
        #region Event Notification
        private void FireNewFrame(ReceivingDataFrame receivedDataFrame)
        {
            // Copying the delegate first means a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            EventHandler<ReceivingDataFrameEventArgs> frameReceived = NewDataFrameReceived;

            if (frameReceived != null)
            {
                frameReceived(this, new ReceivingDataFrameEventArgs(receivedDataFrame));
            }
        }

        private void FireWeightChanged(Weight weight)
        {
            EventHandler<ScaleWeightChangedEventArgs> weightChanged = this.WeightChanged;
            if (weightChanged != null)
            {
                weightChanged(this, new ScaleWeightChangedEventArgs(this, weight));
            }
        }

        #endregion // Event Notification
        #region IScale Members

        /// <summary>
        /// Returns a fresh default Weight and sends nothing; decoded readings reach callers only
        /// through WeightChanged.
        /// </summary>
        public IWeight GetWeight()
        {
            return new Weight();
        }

        public void TryConnect(string portName)
        {
           // COM port already open.
           if (m_SerialPort != null)
           {
               return;
           }

            m_SerialPort = new SerialPort();

            m_PortName = portName;

            m_SerialPort.PortName = m_PortName;
            m_SerialPort.BaudRate = 9600;
            m_SerialPort.Parity = Parity.None;
            m_SerialPort.DataBits = 8;
            m_SerialPort.StopBits = StopBits.One;
            m_SerialPort.Handshake = Handshake.None;
            m_SerialPort.RtsEnable = true;
            

            m_SerialPort.Open();

            m_SerialPort.DataReceived += OnSerialPortDataReceived;
        }

        /// <summary>
        /// Runs on a serial port worker thread. The lock keeps the shared queue and current frame
        /// consistent if two events overlap, and keeps Disconnect from closing the port meanwhile.
        /// </summary>
        private void OnSerialPortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            lock (m_SynchronizeReceivingLock)
            {
                // An event raised before Disconnect took the lock finds the port gone.
                if (m_SerialPort == null)
                {
                    return;
                }

                switch (e.EventType)
                {
                    case SerialData.Chars:

                        // Reads exactly the count buffered at this moment; bytes arriving later
                        // raise another DataReceived event.
                        int bytesToBeRead = m_SerialPort.BytesToRead;

                        byte[] receivedBytes = new byte[bytesToBeRead];

                        int bytesRead = m_SerialPort.Read(receivedBytes, 0, bytesToBeRead);

                        // Debug.Fail shows only in debug builds; either way processing continues
                        // with the bytes actually read.
                        if (bytesToBeRead != bytesRead)
                        {
                            int notRead = m_SerialPort.BytesToRead;
                            Debug.Fail(String.Format("There are {0} bytes to be read, and bytesRead is {1},  actually not read:{2}", bytesToBeRead, bytesRead, notRead));
                        }

                        // Passing bytesRead rather than the array length queues only the filled
                        // part of the buffer.
                        this.CreateFramesFromBuffer(receivedBytes, bytesRead);

                        break;

                    case SerialData.Eof:

                        int notReadBytes = m_SerialPort.BytesToRead;

                        Debug.Fail(String.Format("Reading to EOF not implemented number of bytes to read: {0}", notReadBytes));

                        break;

                    default:

                        // SerialData has only Chars and Eof, so this branch is reached only for a
                        // value outside that enum.
                        throw new ExcelScaleException(String.Format("DataReceived - Unkown EventType:{0}", e.EventType));

                }
            }
        }

        private void CreateFramesFromBuffer(byte[] inputBuffer, int bytesToAnalyse)
        {
            for (int i = 0; i < bytesToAnalyse; i++)
            {
                m_InternalByteQueue.Enqueue(inputBuffer[i]);
            }

            AnalyseInternalByteQueue();
        }

        private void AnalyseInternalByteQueue()
        {
            // After a frame completes it is replaced by a new one, so the loop keeps draining. For
            // example, with one and a half frames queued, the first is fired and the rest stays in
            // the new partial frame until more bytes arrive.
            while ((m_InternalByteQueue.Count > 0) && (m_CurrentFrame.IsComplete == false))
            {
                m_CurrentFrame.AddByte(m_InternalByteQueue.Dequeue());

                if (m_CurrentFrame.IsComplete)
                {
                    // Handlers run before the frame is replaced, so WeightChanged subscribers
                    // execute inside this loop on the receiving thread.
                    FireNewFrame(m_CurrentFrame);
                    m_CurrentFrame = new ReceivingDataFrame();
                }            
            }
        }

        private void AnalyseReceivedDataFrame(ReceivingDataFrame receivedDataFrame)
        {
            UpdateWeight(receivedDataFrame.WeightBytes, receivedDataFrame.UnitBytes);
        }

        private void UpdateWeight(Byte[] weightBytes, Byte[] unitBytes)
        {
            Weight tempWeight = new Weight();

            // Subtracting 48, the ASCII code of '0', turns each digit into its value. For example,
            // "001234" accumulates 0, 0, 1, 12, 123 and then 1234; bytes that are not digits are
            // not checked.
            for (int i = 0; i < 6; i++)
            {
                tempWeight.Value = tempWeight.Value * 10 + (weightBytes[i] - 48);
            }

            // ASCII 'g' followed by a space selects grams, and 'o' 'z' selects tenths of an ounce;
            // any other pair leaves the unit a new Weight starts with.
            if ((unitBytes[0] == 103) && (unitBytes[1] == 32))
            {
                tempWeight.Unit = EWeightUnits.Unit_Gram;
            }

            else if ((unitBytes[0] == 111) && (unitBytes[1] == 122))
            {
                tempWeight.Unit = EWeightUnits.Unit_Tenth_Ounce;
            }

            // The comparison relies on the Weight operator, which has to account for the unit,
            // because the limit is in tenths of an ounce.
            if (tempWeight <= sm_ExcelScaleMaxWeight)
            {
                // Readings above the limit are dropped without any event.
                FireWeightChanged(tempWeight);
            }
        }

        /// <summary>
        /// Safe to call more than once, and safe before any connect. After it, TryConnect can open
        /// a port again. It waits for a receive handler that is running to finish.
        /// </summary>
        public void Disconnect()
        {
            lock (m_SynchronizeReceivingLock)
            {
                if (m_SerialPort != null)
                {
                    // Unsubscribing before Close stops further events from reaching the handler
                    // once the lock is released.
                    m_SerialPort.DataReceived -= OnSerialPortDataReceived;

                    if (m_SerialPort.IsOpen)
                    {
                        // The discard calls are guarded because SerialPort throws
                        // InvalidOperationException when they are called on a closed port.
                        m_SerialPort.DiscardInBuffer();
                        m_SerialPort.DiscardOutBuffer();
                    }

                    m_SerialPort.Close();
                }

                m_SerialPort = null;
            }
        }

        #endregion // IScale Members
        #region Common Methods & Functions

        /// <summary>
        /// Needs m_SerialPort set by TryConnect. The message is written in pieces of at most 1024
        /// bytes; for example, 2500 bytes go out as 1024, 1024 and 452.
        /// </summary>
        private void Send(Byte[] serialByteMessage)
        {
            lock (m_SynchronizeSendingLock)
            {
                // MSDN: -> maximum for a simple, non-overflow, nonblocking asynchronous write
                int bytesSent = 0;
                int maxBytesToWrite = 1024;
                // bytesSent is still 0 here, so this is the full message length.
                int bytesToSend = serialByteMessage.Length - bytesSent;

                while (bytesToSend > 0)
                {
                    if (maxBytesToWrite > bytesToSend)
                    {
                        maxBytesToWrite = bytesToSend;
                    }

                    m_SerialPort.Write(serialByteMessage, bytesSent, maxBytesToWrite);
                    bytesSent += maxBytesToWrite;
                    bytesToSend -= maxBytesToWrite;
                }
            }
        }

        /// <summary>
        /// For example, "P" becomes the three bytes STX, 0x50, ETX.
        /// </summary>
        private void SendPcCommand(string commandText)
        {
            List<Byte> byteMessage = new List<Byte>();

            byteMessage.Add(STX);
            byteMessage.AddRange(this.GetAsciiBytesFromString(commandText));
            byteMessage.Add(ETX);

            this.Send(byteMessage.ToArray());
        }

        private Byte[] GetAsciiBytesFromString(string commandText)
        {
            // Encoding.ASCII turns any character outside ASCII into '?', so such characters never
            // reach the scale unchanged.
            return Encoding.ASCII.GetBytes(commandText);
        }

        #endregion // General
        #region IExcelScaleCommands

        public void CmdGetWeight()
        {
            this.SendPcCommand("P");
        }

        public void CmdZeroScale()
        {
            this.SendPcCommand("Z");
        }

        private void CmdSetGeodaticCode(string geodaticCode)
        {
            // A code of "12" sends STX 'G' '1' '2' ETX; a null code concatenates as empty and
            // sends only "G".
            this.SendPcCommand("G" + geodaticCode);
        }

        #endregion // IExcelScaleCommands
        #region Explicit Interface
        #region IScale

        /// <summary>
        /// Forwarding to the public event means handlers added through either name are raised by
        /// the same FireWeightChanged call.
        /// </summary>
        event EventHandler<ScaleWeightChangedEventArgs> IScale.WeightChanged
        {
            add    {  this.WeightChanged += value;  }
            remove { this.WeightChanged -= value;  }
        }

        IWeight IScale.GetWeight()
        {
            return this.GetWeight();
        }
        
        #endregion // IScale
        #region IExelScaleCommands

        /// <summary>
        /// Only sends the request; any resulting reading arrives later through WeightChanged.
        /// </summary>
        void IExelScaleCommands.GetWeight()
        {
            this.CmdGetWeight();
        }

        void IExelScaleCommands.ZeroScale()
        {
            this.CmdZeroScale();
        }

        void IExelScaleCommands.SetGeodesicCode(string code)
        {
            this.CmdSetGeodaticCode(code);
        }

        #endregion // IExelScaleCommands
        #region IUsbDevice

        string IUsbDevice.DeviceId
        {
            // this.DeviceId binds to the public auto-property, not this explicit member, so the
            // forwarding does not recurse; the same holds for the members below.
            get { return this.DeviceId; }
            set { this.DeviceId = value; }
        }

        string IUsbDevice.VendorId
        {
            get { return this.VendorId; }
            set { this.VendorId = value; }
        }

        string IUsbDevice.ProductId
        {
            get { return this.ProductId; }
            set { this.ProductId = value; }
        }

        string IUsbDevice.RevisionId
        {
            get { return this.RevisionId; }
            set { this.RevisionId = value; }
        }

        string IUsbDevice.Description
        {
            get { return this.Description; }
            set { this.Description = value; }
        }


        #endregion // IUsbDevice
        #region IUsbSerialDevice

        string IUsbSerialDevice.PortName
        {
            // Shares m_PortName with TryConnect, which overwrites it; setting it does not move a
            // port that is already open.
            get { return this.PortName; }
            set { this.PortName = value; }
        }

        #endregion // IUsbSerialDevice

        #endregion // Explicit Interface
        #region Properties

        // IUsbDevice

        public string DeviceId { get; set; }

        public string VendorId { get; set; }

        public string ProductId { get; set; }

        public string RevisionId { get; set; }

        public string Description { get; set; }

        public string PortName
        {
            get { return m_PortName; }
            set { m_PortName = value; }
        }

        // Public Property for accessing the single Instance of the ExcelScaleProxy

        public static ExcelScaleProxy Instance
        {
            // The one instance is built by the static constructor, so every caller, including the
            // disconnect use case, shares its port and frame state.
            get { return sm_Instance; }
        }

        #endregion // Properties
        #endregion
    }

    #endregion // class ExcelScaleProxy
}
