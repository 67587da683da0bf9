/*
 * Registers the component licence when the application object is built. At startup it stores the
 * event arguments in Application.Properties under "EventArgs" for later code to read, and shows a
 * topmost splash image that closes automatically.
 */
using System;
using System.Windows;
using Syncfusion.Licensing;

namespace BPMN_RPA_Studio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public SplashScreen splashScreen;
        public StartupEventArgs arguments;
        public App()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            Current.Properties["EventArgs"] = e;
            splashScreen = new SplashScreen("images/BPMN_RPA.png");
            splashScreen.Show(true,true);
        }
    }
}
