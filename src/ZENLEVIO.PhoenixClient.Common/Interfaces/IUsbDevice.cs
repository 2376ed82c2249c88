namespace ZENLEVIO.PhoenixClient.Common.Interfaces
{
    /// <summary>
    /// A USB device as its ids name it.
    /// </summary>
    public interface IUsbDevice
    {
        string DeviceId { get; set; }

        string VendorId { get; set; }

        string ProductId { get; set; }

        string RevisionId { get; set; }

        string Description { get; set; }
    }

    /// <summary>
    /// A USB device that the system reaches through a serial port.
    /// </summary>
    public interface IUsbSerialDevice : IUsbDevice
    {
        string PortName { get; set; }
    }

    public interface ISerialConfigurationInfo
    {
        string PortName { get; set; }

        int BaudRate { get; set; }
    }
}
