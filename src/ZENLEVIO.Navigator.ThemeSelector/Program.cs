using System;
using System.Windows.Forms;

namespace ZENLEVIO.Navigator.ThemeSelector
{
    static class Program
    {
        /// <summary>
        /// Opens the selector for the four /Switch= arguments of the command line.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new FrmThemeSelection(new ThemeConfigurationInfo(args)));
        }
    }
}
