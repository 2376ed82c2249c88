namespace ZENLEVIO.PhoenixClient.Common.Interfaces
{
    using System;
    using System.Windows.Forms;
    using ZENLEVIO.PhoenixClient.UsbDeviceDetection;

    /// <summary>
    /// Watches one kind of USB device for a window and reports when it connects or goes.
    /// </summary>
    public interface IUsbDeviceManager
    {
        event EventHandler<UsbDeviceStatusEventArgs> ConnectionStatusChanged;

        IUsbDevice Initialize(IntPtr windowHandle, string vendorId, string productId, string revisionId);

        IUsbDevice Shutdown();

        void WndProcDeviceChanged(ref Message message);
    }
}
