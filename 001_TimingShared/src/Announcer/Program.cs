using System;
using System.Windows.Forms;

namespace Announcer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Application.Run starts only when a timing station was found; Cancel ends the program.
            EventWindow w = new EventWindow();
            if (w.Setup())
            {
                Application.Run(w);
            }
        }
    }
}
