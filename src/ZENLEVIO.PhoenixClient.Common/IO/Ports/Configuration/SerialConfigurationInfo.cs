/*
 * Plain settable holder of a serial port name and baud rate, with no validation.
 */
namespace ZENLEVIO.PhoenixClient.IO.Ports.Configuration
{
    using ZENLEVIO.PhoenixClient.Common.Interfaces;

    public class SerialConfigurationInfo : ISerialConfigurationInfo
    {
        public string PortName { get; set; }

        public int BaudRate { get; set; }
    }
}
