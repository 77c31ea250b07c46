/*
 * Chooses the first window at startup. It exits when another process with the same name is
 * running, unless the InitialStartUp setting is true. Otherwise it reads a UUID from the current
 * user's registry key and shows MainWindow when one is stored, or LoginWindow when it is not. Any
 * exception during this choice is swallowed, so no window is shown.
 */
using System;
using System.Data;
using System.Windows;
using PelneNo.Properties;
using System.Windows.Controls;
using System.Windows.Media;
using System.Net.Sockets;
using System.Diagnostics;
using Microsoft.Win32;

namespace PelneNo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // A duplicate process only causes an exit when InitialStartUp is false.
            if (checkSingleInstance() == true && PelneNo.Properties.Settings.Default.InitialStartUp == false)
            {
                Environment.Exit(0);
                return;
            }
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PelneNo\", false))
                {
                    if (key != null)
                    {
                        // Convert.ToString returns an empty string for a missing value, so the
                        // empty check below also covers an absent UUID.
                        string UUID = Convert.ToString(key.GetValue("UUID"));

                        if (UUID != null && UUID != "")
                        {
                            MainWindow newMain = new MainWindow();
                            if (PelneNo.Properties.Settings.Default.InitialStartUp == false)
                            {
                                Frame thisframe = null;
                                // Checks frame_main, then each of its visual parents, and stops at
                                // the first one that is a Frame.
                                for (DependencyObject frame = newMain.frame_main; frame != null && thisframe == null; thisframe = frame as Frame, frame = VisualTreeHelper.GetParent(frame))
                                {
                                }
                                if (thisframe != null)
                                {
                                    thisframe.Source = new Uri("Page_Loading.xaml", UriKind.Relative);
                                }
                            }
                            newMain.Show();
                        }
                        else
                        {
                            LoginWindow myLogin = new LoginWindow();
                            myLogin.Show();
                        }
                    }
                    else
                    {
                        LoginWindow myLogin = new LoginWindow();
                        myLogin.Show();
                    }
                }
            }
            catch { }
        }

        private bool checkSingleInstance()
        {
            // The count includes this process, so a result above one means another instance
            // exists.
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                return true;
            }
            return false;
        }
    }
}
