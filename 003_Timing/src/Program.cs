using System;
using System.Windows.Forms;

using Microsoft.Win32;

namespace Timing
{
    static class Program
    {
        /// <summary>
        /// The version of the EULA text; a stored value that differs asks for acceptance again.
        /// </summary>
        private const string kEULAVersion = "1";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            EventWindow w = new EventWindow();
            // The handlers log through the event the window's constructor made.
            Application.ThreadException += EventWindow.ThreadException;
            AppDomain.CurrentDomain.UnhandledException += EventWindow.UnhandledException;

            if (kEULAVersion != Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex", "EULA", null) as string)
            {
                if (!w.EULA(kEULAVersion))
                {
                    return;
                }
            }

            // Application.Run starts only when the window's setup succeeds; otherwise the program
            // exits straight away.
            if (w.Setup())
            {
                Application.Run(w);
            }
        }
    }
}
