/*
 * Tracks plugging and unplugging of one USB serial device model, identified by vendor, product and
 * revision id, and reports each change by COM port. A window is registered for USB device
 * notifications, and each device-change Message passed to OnDeviceChange triggers a registry
 * rescan. That rescan is compared with the previous scan kept in m_PresentDevices. Calling
 * GetAllUsbDeviceComPorts first sets this baseline. Registration and scan failures go to NewError
 * instead of being thrown.
 */
namespace ZENLEVIO.PhoenixClient.UsbDeviceDetection
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Microsoft.Win32;

    /// <summary>
    /// Windows device detection for one kind of USB serial device: registers a window for USB
    /// notifications and finds the device's ports in the registry.
    /// </summary>
    public class DeviceManager
    {
        #region Constants
        /// <summary>
        /// Public, unlike the others, so code outside the class can compare a message's Msg with
        /// it.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x0219;
        /// <summary>
        /// These are the WParam values of a device-change message, and only these two are acted on.
        /// </summary>
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        /// <summary>
        /// A zero flag means the recipient is a window handle, so notifications arrive as messages
        /// to m_WindowHandle.
        /// </summary>
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        private static readonly Guid GUID_DEVINTERFACE_USB_DEVICE = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");
        #endregion // Constants

        #region Events
        public event EventHandler<SerialUsbDeviceInfoEventArgs> NewDeviceAdded;
        public event EventHandler<SerialUsbDeviceInfoEventArgs> RemovedDevice;
        public event EventHandler<ErrorEventArgs> NewError;
        #endregion // Events

        #region Members
        private IntPtr m_WindowHandle;
        private string m_VendorId;
        private string m_ProductId;
        private string m_RevisionId;
        private IntPtr m_NotificationHandle;
        /// <summary>
        /// Holds the last successful scan and starts empty, so an arrival before any
        /// GetAllUsbDeviceComPorts call reports every matching device as new.
        /// </summary>
        private DeviceInfoList m_PresentDevices;
        #endregion // Members

        #region Native
        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public short dbcc_name;
        }

        /// <summary>
        /// SetLastError makes the Marshal.GetLastWin32Error read after a failed registration
        /// meaningful.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, ref DEV_BROADCAST_DEVICEINTERFACE notificationFilter, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);
        #endregion // Native

        #region Constructors
        /// <summary>
        /// The ids are stored unchecked and inserted verbatim into registry paths and the hardware
        /// id, so they must be in the form the registry uses.
        /// </summary>
        public DeviceManager(IntPtr windowHandle, string vendorId, string productId, string revisionId)
        {
            m_WindowHandle = windowHandle;
            m_VendorId = vendorId;
            m_ProductId = productId;
            m_RevisionId = revisionId;
            m_PresentDevices = new DeviceInfoList();
        }
        #endregion // Constructors

        #region Methods
        public void RegisterNotificationHandler()
        {
            DEV_BROADCAST_DEVICEINTERFACE filter = new DEV_BROADCAST_DEVICEINTERFACE();
            filter.dbcc_size = Marshal.SizeOf(filter);
            filter.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
            // Filtering by this class means any USB device, not only the tracked model, produces a
            // message; OnDeviceChange sorts them out by rescanning.
            filter.dbcc_classguid = GUID_DEVINTERFACE_USB_DEVICE;

            m_NotificationHandle = RegisterDeviceNotification(m_WindowHandle, ref filter, DEVICE_NOTIFY_WINDOW_HANDLE);
            // A zero handle means failure, which is reported rather than thrown, so only NewError
            // subscribers attached before this call learn of it.
            if (m_NotificationHandle == IntPtr.Zero)
            {
                RaiseNewError(String.Format("RegisterDeviceNotification failed with error {0}", Marshal.GetLastWin32Error()));
            }
        }

        public void UnregisterDeviceNotification()
        {
            if (m_NotificationHandle != IntPtr.Zero)
            {
                // Resolves to the native function through its IntPtr argument, not to this
                // parameterless method; clearing the handle afterwards makes repeated calls do
                // nothing.
                UnregisterDeviceNotification(m_NotificationHandle);
                m_NotificationHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The ports of the matching devices plugged in now: listed under SERIALCOMM and carrying
        /// all three ids in their HardwareID. The result is kept as the scan that OnDeviceChange
        /// compares with.
        /// </summary>
        public DeviceInfoList GetAllUsbDeviceComPorts()
        {
            DeviceInfoList devices = new DeviceInfoList();
            // With ids 1234, 5678 and 0100 this gives USB\VID_1234&PID_5678&REV_0100, compared
            // ignoring case with each HardwareID entry.
            string hardwareId = String.Format(@"USB\VID_{0}&PID_{1}&REV_{2}", m_VendorId, m_ProductId, m_RevisionId);

            // SERIALCOMM lists the ports present now, while the Enum key keeps entries for devices
            // seen before. If either key is missing, the result is empty.
            using (RegistryKey serialComm = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
            using (RegistryKey deviceKey = Registry.LocalMachine.OpenSubKey(String.Format(@"SYSTEM\CurrentControlSet\Enum\USB\VID_{0}&PID_{1}", m_VendorId, m_ProductId)))
            {
                if (serialComm != null && deviceKey != null)
                {
                    // The value data, not the value names, are the port names, and they are
                    // matched case-sensitively below.
                    string[] presentPorts = Array.ConvertAll(serialComm.GetValueNames(), name => serialComm.GetValue(name) as string);
                    foreach (string instanceName in deviceKey.GetSubKeyNames())
                    {
                        using (RegistryKey instanceKey = deviceKey.OpenSubKey(instanceName))
                        using (RegistryKey parametersKey = instanceKey.OpenSubKey("Device Parameters"))
                        {
                            string[] hardwareIds = instanceKey.GetValue("HardwareID") as string[];
                            string portName = parametersKey == null ? null : parametersKey.GetValue("PortName") as string;
                            // An unplugged device keeps its Enum entry but drops out here because
                            // its port is no longer listed. The revision must also match through
                            // the HardwareID.
                            if (hardwareIds != null && portName != null && Array.IndexOf(presentPorts, portName) >= 0
                                && Array.Exists(hardwareIds, id => String.Equals(id, hardwareId, StringComparison.OrdinalIgnoreCase)))
                            {
                                devices.Add(new SerialUsbDeviceInfo(instanceName, portName, m_VendorId, m_ProductId, m_RevisionId));
                            }
                        }
                    }
                }
            }

            // The baseline is replaced even when the list is empty, so any call resets what the
            // next change is compared with. A registry exception skips this line and keeps the old
            // baseline.
            m_PresentDevices = devices;
            return devices;
        }

        /// <summary>
        /// Scans again on an arrival or a removal and reports the ports that came or went since
        /// the previous scan.
        /// </summary>
        public void OnDeviceChange(ref Message message)
        {
            // Only WParam is read; message.Msg is not checked, so the caller decides which
            // messages reach here.
            long eventType = message.WParam.ToInt64();
            if (eventType != DBT_DEVICEARRIVAL && eventType != DBT_DEVICEREMOVECOMPLETE)
            {
                return;
            }

            // Taken before the scan because GetAllUsbDeviceComPorts overwrites m_PresentDevices.
            DeviceInfoList previousDevices = m_PresentDevices;
            DeviceInfoList presentDevices;
            try
            {
                presentDevices = GetAllUsbDeviceComPorts();
            }
            catch (Exception e)
            {
                RaiseNewError(e.Message);
                return;
            }

            // Suppose the previous scan held COM3. An arrival that now finds COM3 and COM5 raises
            // NewDeviceAdded for COM5 only. A change of an unrelated device raises nothing.
            if (eventType == DBT_DEVICEARRIVAL)
            {
                RaiseMissing(NewDeviceAdded, presentDevices, previousDevices);
            }
            else
            {
                RaiseMissing(RemovedDevice, previousDevices, presentDevices);
            }
        }
        #endregion // Methods

        #region Event Notification
        /// <summary>
        /// Raises the event for each device in devices whose port is not in others.
        /// </summary>
        private void RaiseMissing(EventHandler<SerialUsbDeviceInfoEventArgs> handler, DeviceInfoList devices, DeviceInfoList others)
        {
            foreach (SerialUsbDeviceInfo device in devices)
            {
                // Devices are matched by PortName alone, so a different instance reusing a known
                // port is not reported.
                if (handler != null && !others.Exists(other => other.PortName == device.PortName))
                {
                    handler(this, new SerialUsbDeviceInfoEventArgs(device));
                }
            }
        }

        private void RaiseNewError(string errorMessage)
        {
            EventHandler<ErrorEventArgs> newError = NewError;
            if (newError != null)
            {
                newError(this, new ErrorEventArgs(errorMessage));
            }
        }
        #endregion // Event Notification
    }
}
