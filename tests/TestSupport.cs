/*
 * Builds what the library tests run against: USB serial devices written into the registry, fresh
 * temporary folders, a socat pty pair acting as a scale's serial line, and a synchronization
 * context the test drains by hand. Posted callbacks wait in a queue until the test thread runs
 * them, so whatever the library posts to its context happens at points the test chooses.
 */
namespace ZENLEVIO.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Win32;
    using Xunit;

    /// <summary>
    /// USB serial devices as Windows records them in the registry; under Mono the registry is a
    /// folder of this test run's own.
    /// </summary>
    static class TestDevices
    {
        static TestDevices()
        {
            // Set in the static constructor, so it is in place before this class's first registry
            // write, and each test run gets a new folder.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", TestFolder.Create("registry"));
        }

        public static void PlugIn(string instance, string portName, string vendorId, string productId, string revisionId)
        {
            using (RegistryKey device = Registry.LocalMachine.CreateSubKey(String.Format(@"SYSTEM\CurrentControlSet\Enum\USB\VID_{0}&PID_{1}\{2}", vendorId, productId, instance)))
            using (RegistryKey parameters = device.CreateSubKey("Device Parameters"))
            {
                // HardwareID holds two ids, one with the revision and one without. PortName under
                // Device Parameters and the SERIALCOMM value both give the port.
                device.SetValue("HardwareID", new[] { String.Format(@"USB\VID_{0}&PID_{1}&REV_{2}", vendorId, productId, revisionId), String.Format(@"USB\VID_{0}&PID_{1}", vendorId, productId) });
                parameters.SetValue("PortName", portName);
            }
            using (RegistryKey serialComm = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
            {
                serialComm.SetValue(@"\Device\" + instance, portName);
            }
        }

        /// <summary>
        /// Windows keeps the device's key and drops its port from SERIALCOMM.
        /// </summary>
        public static void Unplug(string instance)
        {
            using (RegistryKey serialComm = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
            {
                // DeleteValue throws if the instance was never plugged in or is already unplugged.
                serialComm.DeleteValue(@"\Device\" + instance);
            }
        }
    }

    static class TestFolder
    {
        public static string Create(string name)
        {
            // The GUID makes each call's parent folder unique, so no two calls share files.
            string folder = Path.Combine(Path.GetTempPath(), "zenlevio-tests-" + Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>
    /// A serial line made of a socat pty pair: the host opens PortName, the test writes frames
    /// into the other end and reads what the host sends.
    /// </summary>
    class ScaleLine : IDisposable
    {
        private readonly Process m_Socat;
        private readonly FileStream m_DeviceEnd;

        public ScaleLine()
        {
            string folder = TestFolder.Create("line");
            PortName = Path.Combine(folder, "host");
            string deviceEnd = Path.Combine(folder, "device");
            m_Socat = Process.Start(new ProcessStartInfo("socat", String.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", deviceEnd, PortName)) { UseShellExecute = false });
            // socat creates the two links after it starts. This waits up to 100 × 50 ms, that is 5
            // seconds, for both, and goes on either way.
            for (int i = 0; i < 100 && !(File.Exists(PortName) && File.Exists(deviceEnd)); i++)
            {
                Thread.Sleep(50);
            }
            // A buffer size of 1 keeps the stream from holding written bytes back.
            m_DeviceEnd = new FileStream(deviceEnd, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
        }

        public string PortName { get; private set; }

        public void Send(string text)
        {
            // Each char is cast to one byte, so only chars below 256 pass unchanged.
            byte[] bytes = Array.ConvertAll(text.ToCharArray(), c => (byte)c);
            m_DeviceEnd.Write(bytes, 0, bytes.Length);
            m_DeviceEnd.Flush();
        }

        public string Receive(int count)
        {
            byte[] bytes = new byte[count];
            int received = 0;
            Task reading = Task.Run(() =>
            {
                int read = 1;
                while (received < count && read > 0)
                {
                    // Read may return fewer bytes than asked, so the loop adds up reads until
                    // count bytes arrive or a read returns 0.
                    received += read = m_DeviceEnd.Read(bytes, received, count - received);
                }
            });
            // Fails if the bytes have not all arrived within 10 seconds.
            Assert.True(reading.Wait(10000), "the host sent fewer bytes");
            return new string(Array.ConvertAll(bytes, b => (char)b), 0, received);
        }

        public void Dispose()
        {
            m_DeviceEnd.Dispose();
            // Kills socat and waits for it to exit, after the test's end has been closed.
            Process.GetProcessById(m_Socat.Id).Kill();
            m_Socat.WaitForExit();
        }
    }

    /// <summary>
    /// The host's context: what is posted to it runs only when the test pumps it, on the test's
    /// thread.
    /// </summary>
    class TestSynchronizationContext : SynchronizationContext
    {
        private readonly BlockingCollection<Action> m_Posted = new BlockingCollection<Action>();

        public override void Post(SendOrPostCallback callback, object state)
        {
            // Only queues the callback; nothing runs until RunPosted takes it.
            m_Posted.Add(() => callback(state));
        }

        public void RunUntil(Func<bool> done)
        {
            while (!done())
            {
                // Fails if 10 seconds pass with nothing posted while done is still false; done is
                // checked again before each callback.
                Assert.True(RunPosted(10000), "nothing was posted to the host's context");
            }
        }

        public bool RunPosted(int timeoutMilliseconds)
        {
            Action posted;
            // Returns false when nothing is posted within the timeout, which the tests use to show
            // that nothing happened.
            if (!m_Posted.TryTake(out posted, timeoutMilliseconds))
            {
                return false;
            }
            posted();
            return true;
        }
    }
}
