/*
 * Watches USB device arrival and removal through a DeviceManager tied to a window handle, and
 * connects or disconnects the shared ExcelScaleProxy. Initialize must run first: it validates the
 * handle and IDs, builds the DeviceManager, attaches its handlers, registers notifications and
 * tries the first matching COM port. Connecting runs asynchronously through
 * UcaSerialConfiguration, whose completed or aborted handler removes its subscriptions and reports
 * the result through ConnectionStatusChanged. The host window passes its messages to
 * WndProcDeviceChanged, which hands WM_DEVICECHANGE on to the DeviceManager, and Shutdown
 * unregisters the notifications.
 */
namespace ZENLEVIO.PhoenixClient.Scales.ExcelScale
{
    using System;
    using System.Windows.Forms;
    using ZENLEVIO.Common;
    using ZENLEVIO.Common.Exceptions;
    using ZENLEVIO.Common.Logging;
    using ZENLEVIO.PhoenixClient.Common.Interfaces;
    using ZENLEVIO.PhoenixClient.IO.Ports.Configuration;
    using ZENLEVIO.Common.UseCases;
    using UsbDeviceDetection;
    using UseCases.Diagnostics;

    public class UsbDeviceManager : IUsbDeviceManager
    {
        #region Events
        public event EventHandler<UsbDeviceStatusEventArgs> ConnectionStatusChanged;
        #endregion // Events

        #region Members
        private DeviceManager m_DeviceManager;
        /// <summary>
        /// When false, TryConnectDevice and RemoveDevice do nothing, so arrivals and removals are
        /// ignored. It can be switched later through AutoDetectionIsEnabled.
        /// </summary>
        private bool m_AutoDetectionIsEnabled;
        private IUsbDevice m_Device;
        /// <summary>
        /// The status events use this as the device, except the first event in TryConnectDevice. It
        /// stays null until Initialize sets it.
        /// </summary>
        private ExcelScaleProxy m_ExcelScaleProxy;
        #endregion // Members

        #region Constructors
        public UsbDeviceManager(bool isAutoDetectionEnabled)
        {
            m_AutoDetectionIsEnabled = isAutoDetectionEnabled;
        }
        #endregion // Constructors

        #region Events
        /// <summary>
        /// Public, so other code can report status too. With no subscribers it does nothing.
        /// </summary>
        public void RaiseConnectionStatusChanged(IUsbDevice usbDevice, bool connected)
        {
            if (ConnectionStatusChanged != null)
                ConnectionStatusChanged(this, new UsbDeviceStatusEventArgs(usbDevice, connected));
        }
        #endregion // Events

        #region Private Methods
        /// <summary>
        /// Checks in order and throws FPApplicationException at the first failure: zero window
        /// handle, then empty vendor, product and revision IDs. Initialize catches the exception
        /// and returns null.
        /// </summary>
        private void Validate()
        {
            // Comparing as Int64 works for both 32-bit and 64-bit IntPtr sizes.
            if (0 == WindowHandle.ToInt64())
            {
                throw new FPApplicationException(Properties.Resources.ErrorWindowHandle);
            }
            if (string.IsNullOrEmpty(VendorId))
            {
                throw new FPApplicationException(Properties.Resources.ErrorVendorId);
            }
            if (string.IsNullOrEmpty(ProductId))
            {
                throw new FPApplicationException(Properties.Resources.ErrorProductId);
            }
            if (string.IsNullOrEmpty(RevisionId))
            {
                throw new FPApplicationException(Properties.Resources.ErrorRevisionId);
            }
        }

        /// <summary>
        /// The break ends the loop after one pass, so only the first listed port is tried. An empty
        /// list connects nothing and raises no event. m_DeviceManager must already be built by
        /// Initialize.
        /// </summary>
        public void AnalyseAndConnect()
        {
            DeviceInfoList devicesInfoList = m_DeviceManager.GetAllUsbDeviceComPorts();

            foreach (SerialUsbDeviceInfo usbDevice in devicesInfoList)
            {
                TryConnectDevice(usbDevice);
                break;
            }
        }

        /// <summary>
        /// The two handlers are added on every attempt, and each handler removes one subscription
        /// of both. So one completion or abort undoes exactly one attempt's subscriptions.
        /// </summary>
        private void TryConnectDevice(SerialUsbDeviceInfo deviceInfo)
        {
            if (m_AutoDetectionIsEnabled)
            {
                SerialConfigurationInfo serialConfiguration = new SerialConfigurationInfo();
                serialConfiguration.PortName = deviceInfo.PortName;
                serialConfiguration.BaudRate = 9600;
                UcaSerialConfiguration.UseCaseCompletedEvent += OnUcaSerialConfigurationUseCaseCompletedEvent;
                UcaSerialConfiguration.UseCaseAbortedEvent += OnUcaSerialConfigurationUseCaseAbortedEvent;
                UcaSerialConfiguration.New.ProcessAsync(new UcaSerialConfiguration.UcaConfigurationArgs(serialConfiguration));
                // Raised as soon as the attempt is queued, before the connect result is known; the
                // completed handler raises it a second time, with the scale, and the aborted
                // handler reports the scale not connected.
                RaiseConnectionStatusChanged(deviceInfo, true);
            }
        }

        /// <summary>
        /// Runs the disconnect use case synchronously. The notification and the not-connected
        /// status are raised only when it reports success, so a failed disconnect raises nothing.
        /// </summary>
        private void RemoveDevice()
        {
            if (m_AutoDetectionIsEnabled)
            {
                UcDisconnectExcelScale.Args lArgs = new UcDisconnectExcelScale.Args();
                UcDisconnectExcelScale.New.Process(lArgs);

                if (lArgs.DisconnectSucceeded)
                {
                    NotificationInfo.RaiseNotifyInfo(Properties.Resources.TextDisconnected);
                    RaiseConnectionStatusChanged(m_ExcelScaleProxy, false);
                }
            }
        }
        #endregion // Private Methods

        #region Event Handlers
        /// <summary>
        /// Any removal reported by the DeviceManager leads to a disconnect. The event's device info
        /// is not examined.
        /// </summary>
        private void OnDeviceManagerRemovedDevice(object sender, SerialUsbDeviceInfoEventArgs e)
        {
            RemoveDevice();
        }

        /// <summary>
        /// A newly added device goes through the same connect path as the startup device, subject
        /// to auto-detection.
        /// </summary>
        private void OnDeviceManagerNewDeviceAdded(object sender, SerialUsbDeviceInfoEventArgs e)
        {
            TryConnectDevice(e.Device);
        }

        /// <summary>
        /// Errors are logged and also shown as an error notification. The connection state is not
        /// changed.
        /// </summary>
        private void OnDeviceManagerNewError(object sender, ErrorEventArgs e)
        {
            Adapter<ILogAdapter>.Instance.Log(EEventType.Error, e.ErrorMessage);
            NotificationInfo.RaiseNotifyInfo(new NotificationInfo(EEventType.Error, e.ErrorMessage));
        }

        private void OnUcaSerialConfigurationUseCaseAbortedEvent(Exception ex)
        {
            // Unsubscribe events for the first try to connect in case of success or error
            UcaSerialConfiguration.UseCaseCompletedEvent -= OnUcaSerialConfigurationUseCaseCompletedEvent;
            UcaSerialConfiguration.UseCaseAbortedEvent -= OnUcaSerialConfigurationUseCaseAbortedEvent;
            // The exception message goes to the user. The proxy is then reported as not connected,
            // even though TryConnectDevice already reported connected.
            NotificationInfo.RaiseNotifyException(new NotificationInfo(EEventType.Error, ex.Message));
            RaiseConnectionStatusChanged(m_ExcelScaleProxy, false);
        }

        private void OnUcaSerialConfigurationUseCaseCompletedEvent(UcaSerialConfiguration.UcaConfigurationArgs args)
        {
            // Unsubscribe events for the first try to connect in case of success or error
            UcaSerialConfiguration.UseCaseCompletedEvent -= OnUcaSerialConfigurationUseCaseCompletedEvent;
            UcaSerialConfiguration.UseCaseAbortedEvent -= OnUcaSerialConfigurationUseCaseAbortedEvent;
            NotificationInfo.RaiseNotifyInfo(Properties.Resources.TextConnected);
            RaiseConnectionStatusChanged(m_ExcelScaleProxy, true);
        }
        #endregion // Event Handlers

        #region Properties
        /// <summary>
        /// This and the three ID properties feed Validate and the DeviceManager constructor.
        /// Changing them after Initialize does not affect the DeviceManager already built from
        /// them.
        /// </summary>
        public IntPtr WindowHandle { get; set; }

        public string VendorId { get; set; }

        public string ProductId { get; set; }

        public string RevisionId { get; set; }

        public bool AutoDetectionIsEnabled
        {
            get
            {
                return m_AutoDetectionIsEnabled;
            }
            set
            {
                m_AutoDetectionIsEnabled = value;
            }
        }
        #endregion // Properties

        #region Interface IUsbDeviceManager Members

        /// <summary>
        /// The properties must be set before Validate and the DeviceManager built from them.
        /// Handlers are attached before RegisterNotificationHandler, so the first notification has
        /// subscribers. Any exception is passed to the notify adapter and null is returned, and
        /// steps already done, such as registration, stay in place.
        /// </summary>
        public IUsbDevice Initialize(IntPtr windowHandle, string vendorId, string productId, string revisionId)
        {
            try
            {
                WindowHandle = windowHandle;
                m_Device = new SerialUsbDeviceInfo("ExcelScale", "", vendorId, productId, revisionId);
                VendorId = vendorId;
                ProductId = productId;
                RevisionId = revisionId;
                Validate();
                m_DeviceManager = new DeviceManager(WindowHandle, VendorId, ProductId, RevisionId);
                m_DeviceManager.NewError += OnDeviceManagerNewError;
                m_DeviceManager.NewDeviceAdded += OnDeviceManagerNewDeviceAdded;
                m_DeviceManager.RemovedDevice += OnDeviceManagerRemovedDevice;
                m_DeviceManager.RegisterNotificationHandler();
                // Set before the first connect, whose completion reports this scale.
                m_ExcelScaleProxy = ExcelScaleProxy.Instance;
                AnalyseAndConnect();
                return m_ExcelScaleProxy;
            }
            catch(Exception e)
            {
                Adapter<INotifyAdapter>.Instance.Notify(e);
                return null;
            }
        }

        /// <summary>
        /// Does not disconnect the scale or detach the handlers. If Initialize never got as far as
        /// setting the proxy, it returns null.
        /// </summary>
        public IUsbDevice Shutdown()
        {
            if (null != m_DeviceManager)
            {
                m_DeviceManager.UnregisterDeviceNotification();
            }
            return m_ExcelScaleProxy;
        }
        
        /// <summary>
        /// Called from the host window procedure. All messages other than WM_DEVICECHANGE are
        /// ignored, as is every message before Initialize creates the DeviceManager. Exceptions are
        /// reported rather than rethrown, so message handling goes on.
        /// </summary>
        public void WndProcDeviceChanged(ref Message message)
        {
            try
            {
                if (null != m_DeviceManager)
                {
                    switch (message.Msg)
                    {
                        case DeviceManager.WM_DEVICECHANGE:
                            m_DeviceManager.OnDeviceChange(ref message);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Adapter<INotifyAdapter>.Instance.Notify(e);
            }
        }
        #endregion
    }
}
