/*
 * Runs the scale library in a console program around one window. Main sends the library's logs,
 * notifications, connection changes and weights to the console. It then starts a thread that turns
 * typed lines into scale commands, builds the scale list from the arguments and runs the form. The
 * form starts the library on load with its handle and context, passes device-change messages to
 * the shared proxy, and shuts the library down when it closes.
 */
namespace ZENLEVIO.Examples.ScaleHost
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows.Forms;
    using ZENLEVIO.Common;
    using ZENLEVIO.Common.Logging;
    using ZENLEVIO.Common.UseCases;
    using ZENLEVIO.PhoenixClient.Scales.ExcelScale;
    using ZENLEVIO.PhoenixClient.UsbDeviceDetection;
    using ZENLEVIO.PhoenixClient.UsbScales;
    using ZENLEVIO.PhoenixClient.UsbScales.UseCases;

    /// <summary>
    /// Writes what the library logs and reports to the console.
    /// </summary>
    class ConsoleAdapter : ILogAdapter, INotifyAdapter
    {
        public void Log(EEventType eventType, string message)
        {
            Console.WriteLine("log {0}: {1}", eventType, message);
        }

        public void Notify(Exception exception)
        {
            Console.WriteLine("notify: " + exception.Message);
        }
    }

    /// <summary>
    /// The host's part: a window whose handle and message loop the scale library needs. Its
    /// arguments name the scales, three ids each: vendor, product and revision. Lines typed on
    /// its input go to the connected scale as commands: P (get weight), Z (zero) or G and a code.
    /// </summary>
    class ScaleHostForm : Form
    {
        /// <summary>
        /// The scales built from the arguments, kept until OnLoad hands them to the initialization
        /// use case.
        /// </summary>
        private readonly List<SerialUsbDeviceInfo> m_ScaleDevices;

        private ScaleHostForm(List<SerialUsbDeviceInfo> scaleDevices)
        {
            m_ScaleDevices = scaleDevices;
            Text = "Scale host";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // OnLoad runs on the UI thread once the handle exists, so the handle and the context
            // passed here both belong to the form's message loop.
            UcInitializeExternalScale.New.Process(new UcInitializeExternalScale.Args(Handle, SynchronizationContext.Current, m_ScaleDevices));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            UcShutdownExternalScale.New.Process(new UseCase.NoArgs());
            base.OnFormClosed(e);
        }

        protected override void WndProc(ref Message message)
        {
            // Only device-change messages go to the proxy, and every message, that one included,
            // still reaches the base handler.
            if (message.Msg == DeviceManager.WM_DEVICECHANGE)
            {
                UsbScaleProxy.Instance.OnDeviceChanged(ref message);
            }
            base.WndProc(ref message);
        }

        [STAThread]
        static void Main(string[] args)
        {
            ConsoleAdapter consoleAdapter = new ConsoleAdapter();
            // One object serves as both the log adapter and the notify adapter, through these
            // process-wide slots.
            Adapter<ILogAdapter>.Instance = consoleAdapter;
            Adapter<INotifyAdapter>.Instance = consoleAdapter;
            NotificationInfo.NotifyInfo += info => Console.WriteLine("info: " + info.Message);
            NotificationInfo.NotifyException += info => Console.WriteLine("exception: " + info.Message);
            UsbScaleProxy.Instance.ConnectionStatusChanged += (sender, e) => Console.WriteLine("scale {0}: {1}", e.Scale == null ? null : e.Scale.PortName, e.IsConnected ? "connected" : "disconnected");
            UsbScaleProxy.Instance.WeightChanged += (sender, e) => Console.WriteLine("weight: " + e.Weight);
            IExelScaleCommands commands = null;
            // The last connection event sets the target. A connect keeps the scale if it takes
            // commands, and any disconnect clears it, even one from another scale. With several
            // scales, commands go to whichever changed last.
            UsbScaleProxy.Instance.ConnectionStatusChanged += (sender, e) => commands = e.IsConnected ? e.Scale as IExelScaleCommands : null;
            // Console.ReadLine blocks, so input runs on its own thread, away from the message
            // loop. As a background thread it does not keep the process alive after the form
            // closes.
            Thread input = new Thread(() =>
            {
                for (string line; (line = Console.ReadLine()) != null;)
                {
                    if (commands == null)
                    {
                        Console.WriteLine("no scale connected");
                    }
                    else if (line == "P")
                    {
                        commands.GetWeight();
                    }
                    else if (line == "Z")
                    {
                        commands.ZeroScale();
                    }
                    else if (line.StartsWith("G"))
                    {
                        commands.SetGeodesicCode(line.Substring(1));
                    }
                }
            });
            input.IsBackground = true;
            input.Start();

            List<SerialUsbDeviceInfo> scaleDevices = new List<SerialUsbDeviceInfo>();
            // Takes the arguments three at a time and drops one or two left over. For example,
            // seven arguments give scales from 0–2 and 3–5, the seventh is dropped, and no
            // arguments give an empty list.
            for (int i = 0; i + 2 < args.Length; i += 3)
            {
                scaleDevices.Add(new SerialUsbDeviceInfo("ExcelScale", "", args[i], args[i + 1], args[i + 2]));
            }
            Application.Run(new ScaleHostForm(scaleDevices));
        }
    }
}
