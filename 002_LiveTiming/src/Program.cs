using System;
using System.Windows.Forms;

namespace LiveTiming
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
      // Application.Run starts only when the window's setup succeeds; otherwise the program exits
      // straight away.
      EventWindow w = new EventWindow();          
      if( w.Setup() )
      {
        Application.Run( w );
      }
    }
  }
}
