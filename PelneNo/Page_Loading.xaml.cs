/*
 * Fetches the client settings and then signs in silently, each in its own background worker, and
 * opens Page_Main on success or Page_Error otherwise. The sign-in worker starts only from the
 * settings worker's completion handler, because SilentLogin posts to the LoginURL that GetSettings
 * stores.
 */
using System;
using System.Windows.Controls;

namespace PelneNo
{
    /// <summary>
    /// Signs in again with the stored Email and Password when the app starts with a UUID.
    /// </summary>
    public partial class Page_Loading : Page
    {
        public Page_Loading()
        {
            InitializeComponent();

            MainWindow.ConfigClass.getSettings = ServerProcess.StartWorker((s, e) => e.Result = ServerProcess.GetSettings(), (s, e) =>
            {
                if (!(bool)e.Result)
                {
                    // RunWorkerCompleted is raised on the UI thread that started the worker, so
                    // navigating from here is allowed.
                    ShowError();
                    return;
                }
                MainWindow.ConfigClass.silentLogin = ServerProcess.StartWorker((s2, e2) => e2.Result = ServerProcess.SilentLogin(), (s2, e2) =>
                {
                    if ((bool)e2.Result)
                    {
                        NavigationService.Navigate(new Uri("Page_Main.xaml", UriKind.Relative));
                    }
                    else
                    {
                        ShowError();
                    }
                });
            });
        }

        private void ShowError()
        {
            Properties.Settings.Default.Error = "err_internal";
            NavigationService.Navigate(new Uri("Page_Error.xaml", UriKind.Relative));
        }
    }
}
