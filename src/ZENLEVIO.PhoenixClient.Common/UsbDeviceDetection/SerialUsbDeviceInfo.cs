namespace ZENLEVIO.PhoenixClient.UsbDeviceDetection
{
    using System.Collections.Generic;
    using ZENLEVIO.PhoenixClient.Common.Interfaces;

    /// <summary>
    /// A USB serial device: its name, the port it has (empty while unknown) and its three ids.
    /// </summary>
    public class SerialUsbDeviceInfo : IUsbSerialDevice
    {
        public SerialUsbDeviceInfo(string description, string portName, string vendorId, string productId, string revisionId)
        {
            Description = description;
            PortName = portName;
            VendorId = vendorId;
            ProductId = productId;
            RevisionId = revisionId;
        }

        public string DeviceId { get; set; }

        public string VendorId { get; set; }

        public string ProductId { get; set; }

        public string RevisionId { get; set; }

        public string Description { get; set; }

        public string PortName { get; set; }
    }

    public class DeviceInfoList : List<SerialUsbDeviceInfo>
    {
    }
}
