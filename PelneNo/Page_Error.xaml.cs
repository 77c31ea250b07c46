/*
 * Shows an error page whose heading and message depend first on whether the machine is online and
 * then on the stored Error setting, which it clears once read. The Try again button walks up the
 * visual tree to the hosting Frame and points it back at the loading page.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelneNo
{
    public partial class Page_Error : Page
    {
        public Page_Error()
        {
            InitializeComponent();

            // The connection check wins over the stored code. When the machine is online and the
            // code is anything but err_internal, the labels are left unchanged.
            if (!CheckInternetConnection())
            {
                error_label_text.Text = "Oops!... No internet connection.";
                error_message_text.Text = "Please check your internet connection and try again.";
            }
            else if (Properties.Settings.Default.Error == "err_internal")
            {
                error_label_text.Text = "Oops!... Something went wrong.";
                error_message_text.Text = "Please try again in a few moments or restart the PelneNo application.";
            }
            // Both settings are cleared so that a later visit shows the error code only if it has
            // been set again.
            Properties.Settings.Default.UnknownUser = false;
            Properties.Settings.Default.Error = "";
        }

        // Determine if computer is connected to the internet
        private static bool CheckInternetConnection()
        {
            int desc;
            // The description flags are discarded and only the boolean result is used. The
            // reserved argument is passed as 0, as the wininet API requires.
            return NativeMethods.InternetGetConnectedState(out desc, 0);
        }

        // Try again (go back to loading page)
        private void TryAgainBtn_Click(object sender, RoutedEventArgs e)
        {
            Frame mainFrame = null;

            // The loop body is empty. Each pass tests the current ancestor as a Frame and then
            // steps to its parent, stopping at the first Frame or at the tree root.
            for (DependencyObject obj = VisualTreeHelper.GetParent(this); obj != null && mainFrame == null; mainFrame = obj as Frame, obj = VisualTreeHelper.GetParent(obj));
            if (mainFrame != null)
            {
                mainFrame.Source = new Uri("Page_Loading.xaml", UriKind.Relative);
            }
        }

        // Declare Internet Connection Native Function
        internal static class NativeMethods
        {
            [DllImport("wininet.dll")]
            internal extern static bool InternetGetConnectedState(out int Description, int ReservedValue);
        }
    }
}
