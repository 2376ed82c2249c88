/*
 * Keeps one process-wide hub that turns each USB serial scale into a device manager and relays its
 * weight and connection events to subscribers. Initialize must run first, because it stores the
 * window handle that each new manager is initialised with and the synchronization context that
 * every device event is posted through. Device-side handlers post onto that context under a lock,
 * and the dispatch methods raise the public events on the context's thread. ShutDown stops each
 * manager, unhooks both handlers and raises a final disconnected event directly on the caller's
 * thread.
 */
namespace ZENLEVIO.PhoenixClient.UsbScales
{
    using ZENLEVIO.PhoenixClient.Common.Interfaces;
    using ZENLEVIO.PhoenixClient.Scales.ExcelScale;
    using ZENLEVIO.PhoenixClient.Scales.Interfaces;
    using ZENLEVIO.PhoenixClient.UsbDeviceDetection;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows.Forms;

    public class UsbScaleProxy
    {
        public event EventHandler<UsbScaleProxyConnectionEventArgs> ConnectionStatusChanged;
        public event EventHandler<ScaleWeightChangedEventArgs> WeightChanged;

        /// <summary>
        /// Built once by the static constructor and exposed through Instance; the private
        /// constructor keeps other code from making a second hub.
        /// </summary>
        private static UsbScaleProxy ms_Instance;
        /// <summary>
        /// Held while a device handler reads the context and posts, so posts coming from several
        /// device threads are serialised.
        /// </summary>
        private object m_Semaphore;
        /// <summary>
        /// Stays null until Initialize; while it is null, every device event is dropped instead of
        /// raised.
        /// </summary>
        private SynchronizationContext m_SynchronizationContext;
        private IntPtr m_WindowHandle;

        /// <summary>
        /// Holds only the managers whose Initialize returned an IScale; OnDeviceChanged and
        /// ShutDown walk this list.
        /// </summary>
        private List<IUsbDeviceManager> m_usbDeviceManagerList;

        static UsbScaleProxy()
        {
            ms_Instance = new UsbScaleProxy();
        }

        private UsbScaleProxy()
        {
            m_Semaphore = new object();

            m_usbDeviceManagerList = new List<IUsbDeviceManager>();
        }

        private void RaiseConnectionStatusChanged(IScale scale, bool isConnected)
        {
            if (ConnectionStatusChanged != null)
            {
                ConnectionStatusChanged.Invoke(this, new UsbScaleProxyConnectionEventArgs(scale, isConnected));
            }
        }

        private void RaiseWeightChanged(IScale scale, IWeight weight)
        {
            if (WeightChanged != null)
            {
                WeightChanged.Invoke(this, new ScaleWeightChangedEventArgs(scale, weight));
            }
        }

        /// <summary>
        /// Passes a window's device-change message by reference to every kept manager, so each one
        /// can react to plug and unplug notifications.
        /// </summary>
        public void OnDeviceChanged(ref Message message)
        {
            // Handle the device-change message for all USB scales.
            foreach (IUsbDeviceManager usbDeviceMgr in m_usbDeviceManagerList)
            {
                usbDeviceMgr.WndProcDeviceChanged(ref message);
            }
        }

        internal void Initialize(SynchronizationContext synchronizationContext, IntPtr windowHandle)
        {
            // Store the synchronization context for dispatching events and the window handle
            // needed to create scale managers.
            m_SynchronizationContext = synchronizationContext;
            m_WindowHandle = windowHandle;
        }

        internal void AddUsbScale(SerialUsbDeviceInfo scaleDeviceInfo)
        {
            AddUsbManagerForDeviceInfo(scaleDeviceInfo);
        }

        /// <summary>
        /// Each element goes through AddUsbManagerForDeviceInfo in list order; a null list throws
        /// from the foreach.
        /// </summary>
        internal void AddUsbScaleRange(List<SerialUsbDeviceInfo> scaleDeviceInfos)
        {
            foreach (IUsbSerialDevice usbSerialDevice in scaleDeviceInfos)
            {
                this.AddUsbManagerForDeviceInfo(usbSerialDevice);
            }
        }

        internal void ClearScales()
        {
            // Shuts the managers down and unhooks their events before dropping them, so removed
            // scales raise no more events.
            ShutDown();
            m_usbDeviceManagerList.Clear();
        }

        private void AddUsbManagerForDeviceInfo(IUsbSerialDevice serialDeviceInfo)
        {
            UsbDeviceManager usbDeviceManager = new UsbDeviceManager(true);
            // Hook up an event handler for connection status changes; before Initialize, whose
            // first connect can complete on another thread before Initialize returns.
            usbDeviceManager.ConnectionStatusChanged += new EventHandler<UsbDeviceStatusEventArgs>(usbManager_ConnectionStatusChanged);
            // Uses the handle stored by Initialize, so Initialize has to come before any scale is
            // added.
            IScale scaleDevice = usbDeviceManager.Initialize(m_WindowHandle, serialDeviceInfo.VendorId, serialDeviceInfo.ProductId, serialDeviceInfo.RevisionId) as IScale;
            // When Initialize yields no IScale, no weight handler is hooked and the manager is not
            // kept in the list.
            if (scaleDevice != null)
            {
                // Hook up an event handler for the weight-changed event
                scaleDevice.WeightChanged += new EventHandler<ScaleWeightChangedEventArgs>(scaleDevice_WeightChanged);

                // Add the scale device to the list
                m_usbDeviceManagerList.Add(usbDeviceManager);
            }
        }

        private void usbManager_ConnectionStatusChanged(object sender, UsbDeviceStatusEventArgs eventArgs)
        {
            lock (m_Semaphore)
            {
                if (m_SynchronizationContext != null)
                {
                    // Post queues the dispatch on the context and returns without waiting, so the
                    // device thread does not run subscriber code.
                    m_SynchronizationContext.Post(DispatchReceivedConnectionStatus, eventArgs);
                }
            }
        }

        private void scaleDevice_WeightChanged(object sender, ScaleWeightChangedEventArgs eventArgs)
        {
            lock (m_Semaphore)
            {
                if (m_SynchronizationContext != null)
                {
                    // Post carries one state object, so the raising scale and its arguments travel
                    // packed as a two-element array that DispatchWeightChanged unpacks.
                    m_SynchronizationContext.Post(DispatchWeightChanged, new object[] { sender, eventArgs });
                }
            }
        }

        private void DispatchWeightChanged(object args)
        {
            object[] dispatchArgs = args as object[];

            IScale scale = dispatchArgs[0] as IScale;
            ScaleWeightChangedEventArgs eventArgs = dispatchArgs[1] as ScaleWeightChangedEventArgs;

            // If the sender is not an IScale or the arguments have the wrong type, the weight
            // update is dropped silently.
            if (eventArgs != null && scale != null)
            {
                RaiseWeightChanged(scale, eventArgs.Weight);
            }
        }

        private void DispatchReceivedConnectionStatus(object dispatchArgs)
        {
            UsbDeviceStatusEventArgs usbDeviceEventArgs = dispatchArgs as UsbDeviceStatusEventArgs;
            if (usbDeviceEventArgs != null)
            {
                // Only connection changes from devices that are scales reach subscribers; other
                // devices are ignored.
                IScale scaleDevice = usbDeviceEventArgs.UsbDevice as IScale;
                if (scaleDevice != null)
                {
                    RaiseConnectionStatusChanged(scaleDevice, usbDeviceEventArgs.IsConnected);
                }
            }
        }

        /// <summary>
        /// Leaves the managers in the list; only ClearScales empties it.
        /// </summary>
        internal void ShutDown()
        {
            // Go through and clean up active scales.
            foreach (IUsbDeviceManager usbDeviceManager in m_usbDeviceManagerList)
            {
                // Clean up the scale
                IScale scaleDevice = usbDeviceManager.Shutdown() as IScale;

                // Shutdown's result may not be an IScale, and then there is no weight handler to
                // remove.
                if (scaleDevice != null)
                {
                    // Un-hook the event.
                    scaleDevice.WeightChanged -= new EventHandler<ScaleWeightChangedEventArgs>(scaleDevice_WeightChanged);
                }

                // Un-hook the connection status event and raise the event one last time
                usbDeviceManager.ConnectionStatusChanged -= new EventHandler<UsbDeviceStatusEventArgs>(usbManager_ConnectionStatusChanged);
                // Raised at once on the thread calling ShutDown, not posted, so subscribers see
                // the disconnect before ShutDown returns; the scale argument is null when Shutdown
                // returned no IScale.
                RaiseConnectionStatusChanged(scaleDevice, false);
            }
        }

        public static UsbScaleProxy Instance
        {
            get { return ms_Instance; }
        }
    }
}
