using System;
using System.Windows;

namespace Win7LogonBackgroundChanger
{
    /// <summary>
    /// The program's start: opens MainWindow, or only writes the logon button shadow when
    /// started by Util.setButtonSet's elevated relaunch.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // "buttonset=N" writes ButtonSet and ends the process without a window.
            if (e.Args.Length > 0 && e.Args[0].StartsWith("buttonset="))
            {
                Util.setButtonSetRegistry(int.Parse(e.Args[0].Substring("buttonset=".Length)));
                Shutdown();
                return;
            }

            new MainWindow().Show();
        }
    }
}
