/*
 * Checks DeviceManager against registry entries written by TestDevices: which present ports match
 * all three ids, and which added and removed events the change messages raise. Each test uses its
 * own vendor id, because the registry keeps the devices of earlier tests.
 */
namespace ZENLEVIO.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Xunit;
    using ZENLEVIO.PhoenixClient.UsbDeviceDetection;

    public class DeviceManagerTests
    {
        [Fact]
        public void ListsOnlyThePresentPortsWithAllThreeIds()
        {
            TestDevices.PlugIn("match", "/dev/match", "2001", "7001", "0100");
            TestDevices.PlugIn("otherrevision", "/dev/otherrevision", "2001", "7001", "0200");
            TestDevices.PlugIn("otherproduct", "/dev/otherproduct", "2001", "7002", "0100");
            TestDevices.PlugIn("unplugged", "/dev/unplugged", "2001", "7001", "0100");
            // The unplugged device keeps its key and matching ids and loses only its SERIALCOMM
            // entry, yet it must still be left out.
            TestDevices.Unplug("unplugged");

            DeviceInfoList devices = new DeviceManager(new IntPtr(1), "2001", "7001", "0100").GetAllUsbDeviceComPorts();

            Assert.Equal(new[] { "/dev/match" }, devices.ConvertAll(device => device.PortName));
            Assert.Equal("7001", devices[0].ProductId);
        }

        [Fact]
        public void DeviceChangeMessagesRaiseAddedAndRemovedForThePortsThatChanged()
        {
            DeviceManager deviceManager = new DeviceManager(new IntPtr(1), "2002", "7001", "0100");
            List<string> changes = new List<string>();
            deviceManager.NewDeviceAdded += (sender, e) => changes.Add("added " + e.Device.PortName);
            deviceManager.RemovedDevice += (sender, e) => changes.Add("removed " + e.Device.PortName);
            deviceManager.RegisterNotificationHandler();
            deviceManager.GetAllUsbDeviceComPorts();

            TestDevices.PlugIn("first", "/dev/first", "2002", "7001", "0100");
            Send(deviceManager, 0x8000);
            TestDevices.PlugIn("second", "/dev/second", "2002", "7001", "0100");
            Send(deviceManager, 0x0007);
            Send(deviceManager, 0x8000);
            TestDevices.Unplug("first");
            Send(deviceManager, 0x8004);
            deviceManager.UnregisterDeviceNotification();

            // One add per port is expected even though the second port is seen by two messages
            // (0x0007, then 0x8000). The unplug yields only the removal of /dev/first.
            Assert.Equal(new[] { "added /dev/first", "added /dev/second", "removed /dev/first" }, changes);
        }

        private static void Send(DeviceManager deviceManager, int eventType)
        {
            // WParam carries the event type and LParam is zero. The message goes straight to
            // OnDeviceChange, with no window receiving it.
            Message message = Message.Create(new IntPtr(1), DeviceManager.WM_DEVICECHANGE, new IntPtr(eventType), IntPtr.Zero);
            deviceManager.OnDeviceChange(ref message);
        }
    }
}
