/*
 * Stand-in for System.IO.Ports.SerialPort, compiled into the ExcelScale assembly when not
 * building on Windows, since Mono's SerialPort never raises DataReceived and can't open a pty.
 * Only the members that ExcelScaleProxy calls. PortName is a device path, such as one end of a
 * socat pty pair: a background thread reads it, writes go straight through, and the line
 * settings are kept but not applied.
 */
namespace System.IO.Ports
{
    using System.Collections.Generic;
    using System.Threading;

    internal class SerialDataReceivedEventArgs : EventArgs
    {
        public SerialDataReceivedEventArgs(SerialData eventType)
        {
            EventType = eventType;
        }

        public SerialData EventType { get; private set; }
    }

    internal class SerialPort
    {
        private FileStream m_ReadStream;
        private FileStream m_WriteStream;
        private readonly Queue<byte> m_ReceivedBytes = new Queue<byte>();

        public event EventHandler<SerialDataReceivedEventArgs> DataReceived;

        public string PortName { get; set; }

        public int BaudRate { get; set; }

        public Parity Parity { get; set; }

        public int DataBits { get; set; }

        public StopBits StopBits { get; set; }

        public Handshake Handshake { get; set; }

        public bool RtsEnable { get; set; }

        public bool IsOpen
        {
            get { return m_WriteStream != null; }
        }

        public int BytesToRead
        {
            get { lock (m_ReceivedBytes) return m_ReceivedBytes.Count; }
        }

        public void Open()
        {
            m_ReadStream = new FileStream(PortName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            m_WriteStream = new FileStream(PortName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            Thread reader = new Thread(ReadLine);
            reader.IsBackground = true;
            reader.Start(m_ReadStream);
        }

        /// <summary>
        /// Queues what arrives and raises DataReceived, until the port is closed or the line ends.
        /// </summary>
        private void ReadLine(object stream)
        {
            byte[] buffer = new byte[1024];
            try
            {
                int count;
                while ((count = ((FileStream)stream).Read(buffer, 0, buffer.Length)) > 0 && stream == m_ReadStream)
                {
                    lock (m_ReceivedBytes)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            m_ReceivedBytes.Enqueue(buffer[i]);
                        }
                    }

                    EventHandler<SerialDataReceivedEventArgs> dataReceived = DataReceived;
                    if (dataReceived != null)
                    {
                        dataReceived(this, new SerialDataReceivedEventArgs(SerialData.Chars));
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            lock (m_ReceivedBytes)
            {
                int read = 0;
                while (read < count && m_ReceivedBytes.Count > 0)
                {
                    buffer[offset + read++] = m_ReceivedBytes.Dequeue();
                }
                return read;
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            m_WriteStream.Write(buffer, offset, count);
            m_WriteStream.Flush();
        }

        public void DiscardInBuffer()
        {
            lock (m_ReceivedBytes) m_ReceivedBytes.Clear();
        }

        /// <summary>
        /// Writes go straight through, so nothing waits to be discarded.
        /// </summary>
        public void DiscardOutBuffer()
        {
        }

        public void Close()
        {
            if (m_WriteStream != null)
            {
                m_ReadStream.Dispose();
                m_WriteStream.Dispose();
            }
            m_ReadStream = null;
            m_WriteStream = null;
        }
    }
}
