/*
 * Starts the Windows Forms message loop with MainForm as the main window, so closing that form
 * ends the application.
 */
using System;
using System.Windows.Forms;

namespace QuickCrypt
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
