/*
 * Logs a fixed startup message through CommonClass.wojlog in the startup handler and keeps the
 * StartupEventArgs in the static args field for later reads.
 */
using System.Windows;
using CommonClassNS;

namespace MeldaRa
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static StartupEventArgs args;

        private void Application_Startup(object sender, StartupEventArgs e)
        {            
            CommonClass.wojlog("*********** I'm running on Linux  *************");            
            args = e;
        }
    }
}
