/*
 * Lists the *.theme files in the configured theme folder and lets the user apply one or remove the
 * current theme. The list box holds bare file names, and the selection events keep
 * m_SelectedThemeFile in step with them. OK and double-click copy the selected file over
 * ApplicationFolder\ThemeFilenameToOverride, and No Theme deletes that file. Either path then
 * kills every running process whose executable path equals ApplicationName, waits for each to end,
 * and starts the application again. Cancel and Escape only exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Windows.Forms;

namespace ZENLEVIO.Navigator.ThemeSelector
{
    public partial class FrmThemeSelection : Form
    {
        /// <summary>
        /// Filled once at construction; only each Name goes into the list, so TryApplySelectedTheme
        /// has to join the selection back onto ThemeFolder.
        /// </summary>
        FileInfo[] m_themeFiles;
        /// <summary>
        /// Null or empty while nothing is selected, which TryApplySelectedTheme checks before
        /// copying.
        /// </summary>
        string m_SelectedThemeFile;
        ThemeConfigurationInfo m_ThemeConfigurationInfo;

        public FrmThemeSelection(ThemeConfigurationInfo themeConfigurationInfo)
        {
            InitializeComponent();
            m_ThemeConfigurationInfo = themeConfigurationInfo;
            // Runs after InitializeComponent because it fills the list box created there.
            ShowAvailableThemes();
        }

        private void m_butto_Cancel_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void m_button_OK_Click(object sender, EventArgs e)
        {
            TryApplySelectedTheme();
        }

        private void m_button_NoTheme_Click(object sender, EventArgs e)
        {
            // With AppFolder=C:\App and TargetThemeFilename=current.theme this deletes
            // C:\App\current.theme; File.Delete raises no error if the file is already absent.
            File.Delete(m_ThemeConfigurationInfo.ApplicationFolder+"\\"+m_ThemeConfigurationInfo.ThemeFilenameToOverride);
            RestartCallingProcess();
        }

        private void m_listBox_Themes_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Reset first so that clearing the selection leaves no stale file name behind.
            m_SelectedThemeFile = null;

            if (m_listBox_Themes.SelectedItem != null)
            {
                m_SelectedThemeFile = m_listBox_Themes.SelectedItem as String;                
            }
        }

        private void m_listBox_Themes_DoubleClick(object sender, EventArgs e)
        {
            m_SelectedThemeFile = null;

            if (m_listBox_Themes.SelectedItem != null)
            {
                m_SelectedThemeFile = m_listBox_Themes.SelectedItem as String;
                // Double-click applies at once without needing OK.
                TryApplySelectedTheme();
            }
        }

        private void FrmThemeSelection_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // KeyPreview is set on the form, so Escape arrives here even while the list box or
                // a button has focus.
                Application.Exit();
            }
        }

        #region Helper Methods

        private void ShowAvailableThemes() 
        {
            // If the folder is missing, the list stays empty and m_themeFiles stays null.
            if (Directory.Exists(m_ThemeConfigurationInfo.ThemeFolder))
            {
                var ThemeFolder = new DirectoryInfo(m_ThemeConfigurationInfo.ThemeFolder);
                m_themeFiles = ThemeFolder.GetFiles("*.theme");
                foreach (var ThemeFile in m_themeFiles)
                {
                    m_listBox_Themes.Items.Add(ThemeFile.Name);
                }
            }
        }

        private void TryApplySelectedTheme()
        {
            if(String.IsNullOrEmpty(m_SelectedThemeFile))
            {
                MessageBox.Show("Please select a Theme File or close");
                return;
            }
            
            // copy selected theme file to app theme dir
            string TargetFilename = m_ThemeConfigurationInfo.ApplicationFolder + "\\" + m_ThemeConfigurationInfo.ThemeFilenameToOverride;

            // Overwrite is on, so an existing target is replaced; e.g. D:\Themes plus dark.theme
            // is copied to C:\App\current.theme.
            File.Copy(m_ThemeConfigurationInfo.ThemeFolder + "\\" + m_SelectedThemeFile, TargetFilename, true);


            // Reached only if the copy did not throw.
            RestartCallingProcess();
        }

        /// <summary>
        /// Restart the calling application
        /// </summary>
        private void RestartCallingProcess()
        {
            //find proccess id, try to kill

            TryKillRunningInstance(m_ThemeConfigurationInfo.ApplicationName);


            // now try to restart
            ProcessStartInfo pInfo = new ProcessStartInfo(m_ThemeConfigurationInfo.ApplicationName);
            // Relative paths used by the restarted application resolve against its own folder.
            pInfo.WorkingDirectory = m_ThemeConfigurationInfo.ApplicationFolder;
            Process P = new Process();
            P.StartInfo = pInfo;
            P.Start();

        }

        private void TryKillRunningInstance(string applicationNamePath)
        {
            // Asks WMI for all processes so that each one's full executable path can be compared.
            var processSearcher = new ManagementObjectSearcher("SELECT * FROM WIN32_Process");
            var processes = processSearcher.Get();
            foreach (ManagementObject obj in processes)
            {
                //filters
                if (obj["ExecutablePath"] != null && obj["ExecutablePath"].Equals(applicationNamePath))
                {
                    // The match is an exact, case-sensitive string comparison, so ApplicationName
                    // must be the full path exactly as WMI reports it; processes with no path are
                    // skipped.
                    int id = Int32.Parse(obj.GetPropertyValue("ProcessId").ToString());
                    Process process = Process.GetProcessById(id);

                    if (process != null)
                    {
                        process.Kill();
                        // Blocks until this process ends, so the restart in RestartCallingProcess
                        // starts only after every match is gone.
                        process.WaitForExit();
                    }
                    
                }
            }
        }
        #endregion

    }
}
