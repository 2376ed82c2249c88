/*
 * Event arguments for device detection, each carrying only values set in its constructor.
 * DeviceManager raises NewDeviceAdded and RemovedDevice with the affected SerialUsbDeviceInfo, and
 * NewError with a message text. The status arguments pair a device with whether it is connected.
 */
namespace ZENLEVIO.PhoenixClient.UsbDeviceDetection
{
    using System;
    using ZENLEVIO.PhoenixClient.Common.Interfaces;

    public class SerialUsbDeviceInfoEventArgs : EventArgs
    {
        public SerialUsbDeviceInfoEventArgs(SerialUsbDeviceInfo device)
        {
            Device = device;
        }

        public SerialUsbDeviceInfo Device { get; private set; }
    }

    public class UsbDeviceStatusEventArgs : EventArgs
    {
        public UsbDeviceStatusEventArgs(IUsbDevice usbDevice, bool isConnected)
        {
            UsbDevice = usbDevice;
            IsConnected = isConnected;
        }

        public IUsbDevice UsbDevice { get; private set; }

        public bool IsConnected { get; private set; }
    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; private set; }
    }
}
