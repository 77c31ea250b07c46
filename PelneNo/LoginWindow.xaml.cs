/*
 * Code-behind for a borderless login window with CA1416 platform warnings suppressed for the whole
 * file. It lets the user drag the window by its canvas and runs the close and minimize commands.
 * The two custom buttons swap their background images on hover and click. On closing, it asks the
 * two background workers held in static properties to cancel, then saves the application settings.
 */
#pragma warning disable CA1416
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PelneNo.Properties;

namespace PelneNo
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Holds two BackgroundWorker references in static properties so they can be reached
        /// without a window instance; Window_Closing reads both.
        /// </summary>
        public static class ConfigClass
        {
            public static BackgroundWorker getSettings { get; set; }
            public static BackgroundWorker silentLogin { get; set; }
        }

        public LoginWindow()
        {
            InitializeComponent();
        }

        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // WPF's DragMove throws InvalidOperationException unless the left button is down, so
            // other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void CommandBinding_CanExecute_bool(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always true, so the close and minimize commands bound to this handler are never
            // disabled.
            e.CanExecute = true;
        }

        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void CommandBinding_Executed_Minimize(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void closeBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // A new brush is built on every enter or leave, with the image loaded from the
            // application's resources through a relative URI.
            Uri url = new Uri("Resources/CloseActive.png", UriKind.Relative);
            BitmapFrame bitmap = BitmapFrame.Create(Application.GetResourceStream(url).Stream);
            ImageBrush backgroundImage = new ImageBrush
            {
                ImageSource = bitmap
            };
            closeBtn.Background = backgroundImage;
        }

        private void closeBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            Uri url = new Uri("Resources/Close.png", UriKind.Relative);
            BitmapFrame bitmap = BitmapFrame.Create(Application.GetResourceStream(url).Stream);
            ImageBrush backgroundImage = new ImageBrush
            {
                ImageSource = bitmap
            };
            closeBtn.Background = backgroundImage;
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            // The click restores the normal image, the same one MouseLeave sets, so the button
            // doesn't keep its active look after being pressed.
            Uri url = new Uri("Resources/Close.png", UriKind.Relative);
            BitmapFrame bitmap = BitmapFrame.Create(Application.GetResourceStream(url).Stream);
            ImageBrush backgroundImage = new ImageBrush
            {
                ImageSource = bitmap
            };
            closeBtn.Background = backgroundImage;
        }

        private void minimizeBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            Uri url = new Uri("Resources/MinimizeActive.png", UriKind.Relative);
            BitmapFrame bitmap = BitmapFrame.Create(Application.GetResourceStream(url).Stream);
            ImageBrush backgroundImage = new ImageBrush
            {
                ImageSource = bitmap
            };
            minimizeBtn.Background = backgroundImage;
        }

        private void minimizeBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            Uri url = new Uri("Resources/Minimize.png", UriKind.Relative);
            BitmapFrame bitmap = BitmapFrame.Create(Application.GetResourceStream(url).Stream);
            ImageBrush backgroundImage = new ImageBrush
            {
                ImageSource = bitmap
            };
            minimizeBtn.Background = backgroundImage;
        }

        private void minimizeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Like the close button's click, this resets the minimize button to its normal image.
            Uri url = new Uri("Resources/Minimize.png", UriKind.Relative);
            BitmapFrame bitmap = BitmapFrame.Create(Application.GetResourceStream(url).Stream);
            ImageBrush backgroundImage = new ImageBrush
            {
                ImageSource = bitmap
            };
            minimizeBtn.Background = backgroundImage;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancel Async Operation
            try { if (ConfigClass.getSettings.IsBusy) ConfigClass.getSettings.CancelAsync(); } catch { }
            // Each worker has its own try, so a failure on the first doesn't skip the second. A
            // null property, or a worker without cancellation support, throws into the empty
            // catch. CancelAsync only requests a stop and doesn't wait.
            try { if (ConfigClass.silentLogin.IsBusy) ConfigClass.silentLogin.CancelAsync(); } catch { }
            // Runs on every close after the cancel requests, even if both failed; closing itself
            // is never cancelled here.
            Settings.Default.Save();
        }
    }
}
