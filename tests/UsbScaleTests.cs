/*
 * Drives the scale library end to end: registry entries and socat lines act as plugged-in scales,
 * and the library starts with a TestSynchronizationContext the test pumps to receive connection
 * and weight events. Log and notify adapters, notification events and proxy events all land in
 * lists that the tests assert on. Because the adapters and the proxy are process-wide, the
 * constructor installs this instance, and Dispose removes its handlers, clears the proxy's scales,
 * disconnects and closes the lines.
 */
namespace ZENLEVIO.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using Xunit;
    using ZENLEVIO.Common;
    using ZENLEVIO.Common.Exceptions;
    using ZENLEVIO.Common.Logging;
    using ZENLEVIO.Common.UseCases;
    using ZENLEVIO.PhoenixClient.Scales.ExcelScale;
    using ZENLEVIO.PhoenixClient.Scales.ExcelScale.Properties;
    using ZENLEVIO.PhoenixClient.Scales.ExcelScale.UseCases.Diagnostics;
    using ZENLEVIO.PhoenixClient.Scales.Interfaces;
    using ZENLEVIO.PhoenixClient.UsbDeviceDetection;
    using ZENLEVIO.PhoenixClient.UsbScales;
    using ZENLEVIO.PhoenixClient.UsbScales.UseCases;

    /// <summary>
    /// The library as a host runs it: UcInitializeExternalScale, UsbScaleProxy and
    /// UcShutdownExternalScale, on socat lines and registry keys that the tests write. Each test
    /// uses ids of its own, since the registry keeps the devices of earlier tests, and clears the
    /// proxy's scales when it ends.
    /// </summary>
    public class UsbScaleTests : IDisposable, INotifyAdapter, ILogAdapter
    {
        private static readonly IntPtr WindowHandle = new IntPtr(1);
        private readonly TestSynchronizationContext m_Context = new TestSynchronizationContext();
        private readonly List<ScaleLine> m_Lines = new List<ScaleLine>();
        /// <summary>
        /// A concurrent queue, since adapters and notification handlers may be called from threads
        /// other than the test's.
        /// </summary>
        private readonly ConcurrentQueue<string> m_Notifications = new ConcurrentQueue<string>();
        /// <summary>
        /// Filled by proxy events, then read and cleared by WaitForConnectionChange.
        /// </summary>
        private readonly List<UsbScaleProxyConnectionEventArgs> m_ConnectionChanges = new List<UsbScaleProxyConnectionEventArgs>();
        private readonly List<string> m_Weights = new List<string>();

        public UsbScaleTests()
        {
            // These slots are process-wide, so the most recently constructed test instance
            // receives all logs and notifications.
            Adapter<INotifyAdapter>.Instance = this;
            Adapter<ILogAdapter>.Instance = this;
            NotificationInfo.NotifyInfo += OnNotifyInfo;
            // Both notification events share one handler, so info and exception texts go into the
            // same queue.
            NotificationInfo.NotifyException += OnNotifyInfo;
            UsbScaleProxy.Instance.ConnectionStatusChanged += OnConnectionStatusChanged;
            UsbScaleProxy.Instance.WeightChanged += OnWeightChanged;
        }

        public void Dispose()
        {
            NotificationInfo.NotifyInfo -= OnNotifyInfo;
            NotificationInfo.NotifyException -= OnNotifyInfo;
            UsbScaleProxy.Instance.ConnectionStatusChanged -= OnConnectionStatusChanged;
            UsbScaleProxy.Instance.WeightChanged -= OnWeightChanged;
            // Clears the shared proxy before the lines close, so the next test starts with no
            // scales.
            UsbScaleProxy.Instance.ClearScales();
            UcDisconnectExcelScale.New.Process(new UcDisconnectExcelScale.Args());
            m_Lines.ForEach(line => line.Dispose());
        }

        void INotifyAdapter.Notify(Exception exception)
        {
            // Recorded as type name, colon and message, the form the first test expects for
            // FPApplicationException.
            m_Notifications.Enqueue(exception.GetType().Name + ": " + exception.Message);
        }

        void ILogAdapter.Log(EEventType eventType, string message)
        {
            m_Notifications.Enqueue(eventType + ": " + message);
        }

        private void OnNotifyInfo(NotificationInfo info)
        {
            m_Notifications.Enqueue(info.Message);
        }

        private void OnConnectionStatusChanged(object sender, UsbScaleProxyConnectionEventArgs e)
        {
            m_ConnectionChanges.Add(e);
        }

        private void OnWeightChanged(object sender, ScaleWeightChangedEventArgs e)
        {
            m_Weights.Add(e.Weight.ToString());
        }

        private ScaleLine PlugIn(string instance, string vendorId)
        {
            ScaleLine line = new ScaleLine();
            m_Lines.Add(line);
            // Product and revision are fixed, so only the vendor id tells one test's scale from
            // another's.
            TestDevices.PlugIn(instance, line.PortName, vendorId, "7001", "0100");
            return line;
        }

        private void Initialize(params string[] vendorIds)
        {
            List<SerialUsbDeviceInfo> scaleDevices = vendorIds.Select(vendorId => new SerialUsbDeviceInfo("ExcelScale", "", vendorId, "7001", "0100")).ToList();
            UcInitializeExternalScale.New.Process(new UcInitializeExternalScale.Args(WindowHandle, m_Context, scaleDevices));
        }

        private void DeviceChanged(int eventType)
        {
            // The same message the host's WndProc would pass on to the proxy.
            Message message = Message.Create(WindowHandle, DeviceManager.WM_DEVICECHANGE, new IntPtr(eventType), IntPtr.Zero);
            UsbScaleProxy.Instance.OnDeviceChanged(ref message);
        }

        private IScale WaitForConnectionChange(bool isConnected)
        {
            m_Context.RunUntil(() => m_ConnectionChanges.Count > 0);
            // Single fails if more than one change was recorded, so each call expects exactly one.
            Assert.Equal(isConnected, m_ConnectionChanges.Single().IsConnected);
            IScale scale = m_ConnectionChanges.Single().Scale;
            // Cleared so the next wait sees only later changes.
            m_ConnectionChanges.Clear();
            return scale;
        }

        [Fact]
        public void InitializeConnectsThePluggedInScaleAndReportsAnEmptyVendorId()
        {
            ScaleLine line = PlugIn("init", "1001");

            // The empty second vendor id must be reported as an FPApplicationException with
            // ErrorVendorId, while the first scale still connects.
            Initialize("1001", "");

            Assert.Equal(line.PortName, WaitForConnectionChange(true).PortName);
            // Sorting by text != TextConnected puts the connected text first, since false sorts
            // before true. That fixes the order of two texts whose arrival order the test does not
            // depend on.
            Assert.Equal(new[] { Resources.TextConnected, typeof(FPApplicationException).Name + ": " + Resources.ErrorVendorId }, m_Notifications.OrderBy(text => text != Resources.TextConnected));
        }

        [Fact]
        public void FramesOnTheLineReachWeightChanged()
        {
            ScaleLine line = PlugIn("weights", "1002");
            Initialize("1002");
            WaitForConnectionChange(true);

            line.Send("\u0002@000125g \u0003");
            line.Send("\u0002@000250oz\u0003");
            line.Send("\u0002@011201oz\u0003");
            line.Send("\u0002@011200oz\u0003");
            // A frame cut in two with a pause between must still give one weight, "42 g".
            line.Send("\u0002@00");
            Thread.Sleep(300);
            line.Send("0042g \u0003");
            // Two frames in one write give two weights.
            line.Send("\u0002@000001g \u0003\u0002@000160oz\u0003");

            m_Context.RunUntil(() => m_Weights.Count == 6);
            // Seven frames give six weights: 011201oz and 011200oz together add only "70 lb 0 oz".
            Assert.Equal(new[] { "125 g", "1 lb 9 oz", "70 lb 0 oz", "42 g", "1 g", "1 lb 0 oz" }, m_Weights);
        }

        [Fact]
        public void AFrameIsNoLongerCompleteOnceTheNextBegins()
        {
            ReceivingDataFrame frame = new ReceivingDataFrame();
            foreach (char c in "\u0002@000125g \u0003")
            {
                frame.AddByte((byte)c);
            }
            Assert.True(frame.IsComplete);

            // A new 0x02 starts the next frame, so the finished one no longer counts as complete.
            frame.AddByte(0x02);

            Assert.False(frame.IsComplete);
        }

        [Fact]
        public void AScaleWhosePortFailsToOpenIsReportedNotConnected()
        {
            // Registered on a path that does not exist, so the device matches but its port cannot
            // be opened.
            TestDevices.PlugIn("noport", "/nonexistent/port", "1006", "7001", "0100");

            Initialize("1006");

            // The single expected change is a disconnect, not a connect.
            WaitForConnectionChange(false);
        }

        [Fact]
        public void ClearedScalesRaiseNoMoreWeights()
        {
            ScaleLine line = PlugIn("clear", "1007");
            Initialize("1007");
            WaitForConnectionChange(true);

            UsbScaleProxy.Instance.ClearScales();
            line.Send("\u0002@000125g \u0003");

            // Nothing may be posted within 500 ms of the frame, so a cleared scale raises no
            // weight.
            Assert.False(m_Context.RunPosted(500));
        }

        [Fact]
        public void CommandsFromTheHostGoDownTheLine()
        {
            ScaleLine line = PlugIn("commands", "1005");
            Initialize("1005");
            IExelScaleCommands commands = (IExelScaleCommands)WaitForConnectionChange(true);

            commands.GetWeight();
            commands.ZeroScale();
            commands.SetGeodesicCode("0471");

            // 3 bytes for P, 3 for Z and 7 for G0471 make the 13 read; each command is framed by
            // 0x02 and 0x03.
            Assert.Equal("\u0002P\u0003\u0002Z\u0003\u0002G0471\u0003", line.Receive(13));
        }

        [Fact]
        public void AScalePluggedInLaterConnectsAndItsRemovalDisconnects()
        {
            Initialize("1003");
            // With no scale plugged in, initialization posts nothing within 500 ms.
            Assert.False(m_Context.RunPosted(500));

            ScaleLine line = PlugIn("hotplug", "1003");
            // Sent by hand, since no window receives device-change messages here.
            DeviceChanged(0x8000);
            IScale scale = WaitForConnectionChange(true);

            TestDevices.Unplug("hotplug");
            DeviceChanged(0x8004);
            // The disconnect carries the same scale object that connected.
            Assert.Same(scale, WaitForConnectionChange(false));
            // So far exactly these two notifications are expected, connected and then
            // disconnected.
            Assert.Equal(new[] { Resources.TextConnected, Resources.TextDisconnected }, m_Notifications);

            // The port was closed: a scale on another line connects and its weight arrives.
            ScaleLine nextLine = PlugIn("hotplug2", "1003");
            DeviceChanged(0x8000);
            Assert.Equal(nextLine.PortName, WaitForConnectionChange(true).PortName);
            nextLine.Send("\u0002@000007g \u0003");
            m_Context.RunUntil(() => m_Weights.Count == 1);
            Assert.Equal("7 g", m_Weights[0]);
        }

        [Fact]
        public void ShutdownReportsEachScaleDisconnected()
        {
            PlugIn("shutdown", "1004");
            Initialize("1004");
            IScale scale = WaitForConnectionChange(true);

            // Not pumped afterwards, so the disconnects must be raised before Process returns.
            UcShutdownExternalScale.New.Process(new UseCase.NoArgs());

            Assert.NotEmpty(m_ConnectionChanges);
            Assert.All(m_ConnectionChanges, e => Assert.False(e.IsConnected));
            Assert.Contains(m_ConnectionChanges, e => e.Scale == scale);
        }
    }
}
