/*
 * Handles the login page: it reads email and password, checks them, finds the hosting Frame and
 * navigates it to the next page. The email goes into Settings.Default and the password goes to
 * ServerProcess before any checks run. The Frame then gets the loading page if wininet reports a
 * connection, or the error page if not. One error label is shared by all handlers. Focus and
 * typing hide it, and Page_Loaded shows it once when the UnknownUser setting is true. Enter in
 * either box runs the same path as the button.
 */
using PelneNo.Properties;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PelneNo
{
    public partial class Page_Login : Page
    {
        /// <summary>
        /// Only the boolean result is used; the connection-type flags written to desc are ignored.
        /// </summary>
        static bool CheckInternetConnection()
        {
            int desc;
            return NativeMethods.InternetGetConnectedState(out desc, 0);
        }

        public Page_Login()
        {
            InitializeComponent();
            // This change is not saved here; it is written out when Page_Loaded calls Save.
            Settings.Default.InitialStartUp = false;
        }

        private void LogInBtn_Click(object sender, RoutedEventArgs e)
        {
            // These two steps run before the checks below, so the stored email and password change
            // even when an empty or invalid entry makes the method return early.
            Settings.Default.Email = email_textbox.Text;
            ServerProcess.StorePassword(password_textbox.Password);

            bool validEmail = email_textbox.Text.IsValidEmailAddress();
            // The checks run in order. An empty email only takes focus, a malformed email shows a
            // message, and an empty password only takes focus.
            if (email_textbox.Text == "")
            {
                email_textbox.Focus();
                return;
            }
            else if (validEmail == false)
            {
                email_textbox.Focus();
                error_message_text.Text = "Please enter a valid email address.";
                error_message_label.Visibility = Visibility.Visible;
                return;
            }
            else if (password_textbox.Password == "")
            {
                password_textbox.Focus();
                return;
            }

            Frame mainWindow = null;

            // The loop body is empty because the update clause does the work: it casts the current
            // ancestor to Frame and then steps up. The loop stops at the first Frame or when it
            // passes the root. For example, with page → Border → Frame, the first pass gives null
            // and the second finds the Frame.
            for (DependencyObject solutionWindow = VisualTreeHelper.GetParent(this); solutionWindow != null && mainWindow == null; mainWindow = solutionWindow as Frame, solutionWindow = VisualTreeHelper.GetParent(solutionWindow)) 
            { 
            }

            // With no Frame ancestor, the click does nothing more.
            if (mainWindow != null)
            {
                if (CheckInternetConnection())
                {
                    mainWindow.Source = new Uri("Page_Loading_Login.xaml", UriKind.Relative);
                }
                else
                {
                    mainWindow.Source = new Uri("Page_ErrorLogin.xaml", UriKind.Relative);
                }
            }
        }

        private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A sender that is not a DockPanel throws InvalidCastException here, and the empty
                // catch swallows it.
                switch (((DockPanel)sender).Name.ToString())
                {
                    case "email":
                        email_textbox.Focus();
                        email_textbox.Select(email_textbox.Text.Length, 0);
                        // This puts back the generic wording, which replaces the format message
                        // from LogInBtn_Click, and hides the label.
                        error_message_text.Text = "Invalid email address or password.";
                        error_message_label.Visibility = Visibility.Hidden;
                        break;
                    case "password":
                        password_textbox.Focus();
                        SetSelection(password_textbox, password_textbox.Password.Length, 0);
                        error_message_text.Text = "Invalid email address or password.";
                        error_message_label.Visibility = Visibility.Hidden;
                        break;
                    default:
                        break;
                }
            }
            catch
            {
            }
        }

        private void email_textbox_GotFocus(object sender, RoutedEventArgs e)
        {
            email_textbox.Select(email_textbox.Text.Length, 0);
            error_message_text.Text = "Invalid email address or password.";
            error_message_label.Visibility = Visibility.Hidden;
        }

        private void password_textbox_GotFocus(object sender, RoutedEventArgs e)
        {
            SetSelection(password_textbox, password_textbox.Password.Length, 0);
            error_message_text.Text = "Invalid email address or password.";
            error_message_label.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Handled is set for every button, so routing stops here even when the left button is not
        /// the one that changed.
        /// </summary>
        private void email_textbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                email_textbox.Select(0, email_textbox.Text.Length);
            }
            e.Handled = true;
        }

        private void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            // PasswordBox has no public Select, so the non-public instance method is looked up by
            // name and invoked. The callers pass the password length and 0, which puts the caret
            // at the end.
            passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
        }

        private void email_textbox_KeyUp(object sender, KeyEventArgs e)
        {
            error_message_label.Visibility = Visibility.Hidden;
            // The KeyEventArgs is passed on as the RoutedEventArgs the click handler expects, with
            // this page as sender.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                LogInBtn_Click(this, e);
            }
        }

        private void password_textbox_KeyUp(object sender, KeyEventArgs e)
        {
            error_message_label.Visibility = Visibility.Hidden;
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                LogInBtn_Click(this, e);
            }
        }

        private void registerLink_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Settings.Default.RegisterURL);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            email_textbox.Focus();
            error_message_text.Text = "Invalid email address or password.";

            // A true flag shows the failure message when the page arrives. It is cleared and saved
            // right after, so it shows only once.
            if (Settings.Default.UnknownUser == true)
            {
                error_message_label.Visibility = Visibility.Visible;
            }
            else
            {
                error_message_label.Visibility = Visibility.Hidden;
            }

            Settings.Default.UnknownUser = false;
            // This Save also writes out the Email and InitialStartUp changes made earlier on this
            // page.
            Settings.Default.Save();
        }

        internal static class NativeMethods
        {
            [DllImport("wininet.dll")]
            internal extern static bool InternetGetConnectedState(out int Description, int ReservedValue);
        }
    }
}
