/*
 * Runs FrmThemeSelection against folders of its own. One holds two .theme files and one other
 * file; the other holds the current theme file and a running copy of the host program. The tests
 * click the form's buttons, then check the target file and the running processes, which RunningIds
 * finds through ManagementObjectSearcher by executable path. Dispose ends every copy still
 * running.
 */
namespace ZENLEVIO.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Threading;
    using System.Windows.Forms;
    using Xunit;
    using ZENLEVIO.Navigator.ThemeSelector;

    public class ThemeSelectorTests : IDisposable
    {
        private readonly string m_ThemeFolder = TestFolder.Create("themes");
        private readonly string m_AppFolder = TestFolder.Create("app");
        private readonly string m_ApplicationName;
        private readonly string m_TargetFile;
        private readonly int m_RunningId;
        private FrmThemeSelection m_Form;

        /// <summary>
        /// The program to restart is a copy of host.c, built beside the tests.
        /// </summary>
        public ThemeSelectorTests()
        {
            File.WriteAllText(Path.Combine(m_ThemeFolder, "Dark.theme"), "dark");
            File.WriteAllText(Path.Combine(m_ThemeFolder, "Light.theme"), "light");
            // notes.txt lacks the .theme extension, so it must not be listed.
            File.WriteAllText(Path.Combine(m_ThemeFolder, "notes.txt"), "notes");
            m_TargetFile = Path.Combine(m_AppFolder, "current.theme");
            // The target starts as "old", so a copy can be seen to replace it.
            File.WriteAllText(m_TargetFile, "old");
            m_ApplicationName = Path.Combine(m_AppFolder, "host");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "host"), m_ApplicationName);
            // Started with the application folder as its working directory. Its id tells the
            // restarted instance apart from this one.
            m_RunningId = Process.Start(new ProcessStartInfo(m_ApplicationName) { WorkingDirectory = m_AppFolder, UseShellExecute = false }).Id;
        }

        public void Dispose()
        {
            if (m_Form != null)
            {
                m_Form.Dispose();
            }
            foreach (int id in RunningIds().Concat(new[] { m_RunningId }).Distinct())
            {
                // Kills every copy found by path plus the started one, each once. A process
                // already gone makes GetProcessById or Kill throw one of the caught types, and it
                // is skipped.
                try
                {
                    Process.GetProcessById(id).Kill();
                }
                catch (Exception exception) when (exception is ArgumentException || exception is InvalidOperationException)
                {
                }
            }
        }

        private List<int> RunningIds()
        {
            // Compares ExecutablePath exactly with the copy's full path, so only processes from
            // this test's copy count, and a null path never matches.
            return new ManagementObjectSearcher("SELECT * FROM WIN32_Process").Get()
                .Where(process => m_ApplicationName.Equals(process["ExecutablePath"]))
                .Select(process => Convert.ToInt32(process.GetPropertyValue("ProcessId"))).ToList();
        }

        private Control Open()
        {
            // TargetThemeFilename is a name inside AppFolder, which is how it reaches
            // m_TargetFile.
            m_Form = new FrmThemeSelection(new ThemeConfigurationInfo(new[] { "/ThemeFolder=" + m_ThemeFolder, "/AppFolder=" + m_AppFolder, "/TargetThemeFilename=current.theme", "/ApplicationName=" + m_ApplicationName }));
            m_Form.Show();
            return m_Form;
        }

        /// <summary>
        /// One instance runs, not the one that the test started, and in the application folder.
        /// </summary>
        private void AssertRestarted()
        {
            List<int> running = RunningIds();
            // The restarted process may take a moment to appear, so this polls up to 100 × 50 ms.
            for (int i = 0; i < 100 && running.Count == 0; i++)
            {
                Thread.Sleep(50);
                running = RunningIds();
            }
            int restartedId = Assert.Single(running);
            Assert.NotEqual(m_RunningId, restartedId);
            // /proc/<id>/cwd links to the process's working directory, so finding host there shows
            // the process was started in the application folder.
            Assert.True(File.Exists("/proc/" + restartedId + "/cwd/host"));
        }

        [Fact]
        public void SwitchesNeedFourKnownNamesWithOneValueEach()
        {
            ThemeConfigurationInfo info = new ThemeConfigurationInfo(new[] { "/ApplicationName=/a/host", "/TargetThemeFilename=t.theme", "/AppFolder=/a", "/ThemeFolder=/themes" });
            // Each switch reaches its property whatever its position: TargetThemeFilename becomes
            // ThemeFilenameToOverride and AppFolder becomes ApplicationFolder.
            Assert.Equal(new[] { "/a/host", "t.theme", "/a", "/themes" }, new[] { info.ApplicationName, info.ThemeFilenameToOverride, info.ApplicationFolder, info.ThemeFolder });

            info = new ThemeConfigurationInfo(new[] { "/ThemeFolder=/themes", "/AppFolder=/a", "/TargetThemeFilename=t.theme", "/Other=x" });
            // An unknown name in place of ApplicationName leaves ThemeFolder null, with no
            // exception.
            Assert.Null(info.ThemeFolder);

            // Three arguments throw, and both messages are checked word for word.
            Assert.Equal("We need 4 parameter", Assert.Throws<NotSupportedException>(() => new ThemeConfigurationInfo(new[] { "/ThemeFolder=/themes", "/AppFolder=/a", "/TargetThemeFilename=t.theme" })).Message);
            // A value holding a second "=", here "/a=b", is rejected.
            Assert.Equal("Argument not correct", Assert.Throws<NotSupportedException>(() => new ThemeConfigurationInfo(new[] { "/ThemeFolder=/themes", "/AppFolder=/a=b", "/TargetThemeFilename=t.theme", "/ApplicationName=/a/host" })).Message);
        }

        [Fact]
        public void ListsOnlyThemeFiles()
        {
            ListBox themes = (ListBox)Open().Controls["m_listBox_Themes"];

            // Sorted before comparing, since the list's order is not checked.
            Assert.Equal(new[] { "Dark.theme", "Light.theme" }, themes.Items.Cast<string>().OrderBy(name => name));
        }

        [Fact]
        public void OkCopiesTheChosenThemeAndRestartsTheProgram()
        {
            Control form = Open();
            ((ListBox)form.Controls["m_listBox_Themes"]).SelectedItem = "Light.theme";
            ((Button)form.Controls["m_button_OK"]).PerformClick();

            // The target now holds the chosen theme's content.
            Assert.Equal("light", File.ReadAllText(m_TargetFile));
            AssertRestarted();
        }

        [Fact]
        public void NoThemeDeletesTheTargetAndRestartsTheProgram()
        {
            ((Button)Open().Controls["m_button_NoTheme"]).PerformClick();

            Assert.False(File.Exists(m_TargetFile));
            AssertRestarted();
        }
    }
}
