/*
 * Stand-in for the part of System.Management (WMI) that FrmThemeSelection calls, referenced in
 * its place when not building on Windows, where Mono's ManagementObjectSearcher.Get throws
 * NotImplementedException. It answers "SELECT * FROM WIN32_Process" from /proc: one
 * ManagementObject per running process, with its ExecutablePath (the file that /proc/<pid>/exe
 * links) and ProcessId.
 */
namespace System.Management
{
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;

    public class ManagementObjectSearcher
    {
        private readonly string m_QueryString;

        public ManagementObjectSearcher(string queryString)
        {
            m_QueryString = queryString;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        public ManagementObject[] Get()
        {
            if (!String.Equals(m_QueryString, "SELECT * FROM WIN32_Process", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException(m_QueryString);
            }

            List<ManagementObject> processes = new List<ManagementObject>();
            foreach (string directory in Directory.GetDirectories("/proc"))
            {
                int processId;
                if (Int32.TryParse(Path.GetFileName(directory), out processId))
                {
                    byte[] buffer = new byte[4096];
                    int length = readlink(directory + "/exe", buffer, buffer.Length);
                    string executablePath = length < 0 ? null : Encoding.UTF8.GetString(buffer, 0, length);
                    processes.Add(new ManagementObject(executablePath, processId));
                }
            }
            return processes.ToArray();
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();

        internal ManagementObject(string executablePath, int processId)
        {
            m_Properties["ExecutablePath"] = executablePath;
            m_Properties["ProcessId"] = (uint)processId;
        }

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
        }

        public object GetPropertyValue(string propertyName)
        {
            return m_Properties[propertyName];
        }
    }
}
