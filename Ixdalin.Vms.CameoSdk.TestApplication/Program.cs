/*
 * Sets up COM security, then starts the main form under a single-threaded apartment.
 */
using System;
using System.Windows.Forms;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Runs before any form is created.
            DComConnector.SetupComSecurity();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
