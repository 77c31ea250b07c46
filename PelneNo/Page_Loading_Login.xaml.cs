using System;
using System.Windows;
using System.Windows.Controls;

namespace PelneNo
{
    /// <summary>
    /// Signs in with the Email and Password that Page_Login stored. A known user opens the main
    /// window, an unknown one goes back to Page_Login and any other failure to Page_ErrorLogin.
    /// </summary>
    public partial class Page_Loading_Login : Page
    {
        public Page_Loading_Login()
        {
            InitializeComponent();

            LoginWindow.ConfigClass.getSettings = ServerProcess.StartWorker((s, e) => e.Result = ServerProcess.GetSettings(), (s, e) =>
            {
                if (!(bool)e.Result)
                {
                    NavigationService.Navigate(new Uri("Page_ErrorLogin.xaml", UriKind.Relative));
                    return;
                }
                LoginWindow.ConfigClass.silentLogin = ServerProcess.StartWorker((s2, e2) => e2.Result = ServerProcess.SilentLogin(), (s2, e2) =>
                {
                    if ((bool)e2.Result)
                    {
                        new MainWindow().Show();
                        Window.GetWindow(this).Close();
                    }
                    else
                    {
                        NavigationService.Navigate(new Uri(Properties.Settings.Default.UnknownUser ? "Page_Login.xaml" : "Page_ErrorLogin.xaml", UriKind.Relative));
                    }
                });
            });
        }
    }
}
