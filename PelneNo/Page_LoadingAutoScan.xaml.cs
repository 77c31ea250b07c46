/*
 * Shows a spinning indicator while a BackgroundWorker runs an automatic ARP scan, updating the
 * percentage and the found-machine count as progress arrives. Previous scan results are captured
 * when the page is built so they can be written back if the scan fails or is cancelled. When the
 * worker ends, the hosting Frame is found by walking up the visual tree and is sent to the main
 * page, or to the error page if the scan threw. The worker lives in
 * MainWindow.ConfigClass.AutomaticScan so the cancel handler can reach it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace PelneNo
{
    public partial class Page_LoadingAutoScan : Page
    {
        // Temp values
        public string tempFound = Properties.Settings.Default.FoundMachines;
        /// <summary>
        /// Field initialisers run before the constructor starts the worker, so these fields hold
        /// the results from before DoWork clears them.
        /// </summary>
        public int tempFoundCount = Properties.Settings.Default.FoundMachinesCount;

        public Page_LoadingAutoScan()
        {
            InitializeComponent();

            drawCanvas();
            canvas_loading_main.Visibility = Visibility.Visible;
            DoubleAnimation doubleAnimation = new DoubleAnimation();
            doubleAnimation.From = 0;
            doubleAnimation.To = 360;
            doubleAnimation.RepeatBehavior = RepeatBehavior.Forever;
            // A SpeedRatio of 0.9 makes each 0 to 360 degree turn run slightly slower than the
            // animation's one-second default.
            doubleAnimation.SpeedRatio = 0.9;
            spin.BeginAnimation(RotateTransform.AngleProperty, doubleAnimation);

            // Any exception while wiring or starting the worker is swallowed. The page then stays
            // on the spinner with nothing to navigate away.
            try
            {
                // BW for scan
                MainWindow.ConfigClass.AutomaticScan = new BackgroundWorker();
                MainWindow.ConfigClass.AutomaticScan.DoWork += new DoWorkEventHandler(AutomaticScan_DoWork);
                MainWindow.ConfigClass.AutomaticScan.WorkerSupportsCancellation = true;
                MainWindow.ConfigClass.AutomaticScan.ProgressChanged += new ProgressChangedEventHandler(AutomaticScan_ProgressChanged);
                MainWindow.ConfigClass.AutomaticScan.WorkerReportsProgress = true;
                MainWindow.ConfigClass.AutomaticScan.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AutomaticScan_RunWorkerCompleted);
                // Start scan
                MainWindow.ConfigClass.AutomaticScan.RunWorkerAsync();
            }
            catch
            {
                // Do nothing
            }            
        }

        private void drawCanvas()
        {
            var bc = new BrushConverter();
            SolidColorBrush WPF_brush = (SolidColorBrush)bc.ConvertFrom("#FFFF6700");

            // Twelve spokes are drawn, each rotated 30 degrees further about the centre of its 100
            // by 100 box, with opacity rising by one twelfth. For example, i = 3 gives 90 degrees
            // at 0.25, and i = 11 gives 330 degrees at about 0.92.
            for (int i = 0; i < 12; i++)
            {
                Line line = new Line()
                {
                    X1 = 50,
                    X2 = 50,
                    Y1 = 0,
                    Y2 = 20,
                    StrokeThickness = 6,
                    Stroke = WPF_brush,
                    Width = 100,
                    Height = 100
                };
                line.VerticalAlignment = VerticalAlignment.Center;
                line.HorizontalAlignment = HorizontalAlignment.Center;
                line.RenderTransformOrigin = new Point(0.5, 0.5);
                line.RenderTransform = new RotateTransform(i * 30);
                line.Opacity = i / 12d;
                canvas_loading.Children.Add(line);
            }
        }

        private void AutomaticScan_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;
            try
            {
                // Cancellation is checked only here, before the scan begins. Setting e.Cancel
                // makes RunWorkerCompleted see a cancelled run.
                if (MainWindow.ConfigClass.AutomaticScan.CancellationPending == true)
                {
                    e.Cancel = true;
                    return;
                }
                // Reset values
                Properties.Settings.Default.FoundMachines = "";
                Properties.Settings.Default.FoundMachinesCount = 0;
                Properties.Settings.Default.ProgressStep = 0;
                Properties.Settings.Default.Progress = 0;
                // Launch arp scan
                ARP_scan.Start_Scan("automatic", bw);
            }
            catch
            {
                // A failed scan keeps the previous results and leads to Page_Error.
                Properties.Settings.Default.FoundMachines = tempFound;
                Properties.Settings.Default.FoundMachinesCount = tempFoundCount;
                // Rethrowing lets BackgroundWorker hand the exception to RunWorkerCompleted as
                // e.Error.
                throw;
            }
        }

        // Progress change
        private void AutomaticScan_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The displayed percentage is capped at 100, so a report of 130 shows 100.
            if (e.ProgressPercentage < 100)
            {
                ScanPercentage.Text = e.ProgressPercentage.ToString();
            }
            else
            {
                ScanPercentage.Text = "100";
            }
            FoundMachinesCount.Text = Properties.Settings.Default.FoundMachinesCount.ToString();
        }

        // RunWorkerCompleted
        private void AutomaticScan_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Navigation is skipped only when the cancel flag is set and the worker also reports
            // cancellation, because the cancel handler has already navigated. If the flag is set
            // but the scan ran to completion, this handler still navigates.
            if (Properties.Settings.Default.BwCancelled == false || e.Cancelled == false)
            {
                ScanPercentage.Text = "100";
                Frame mainFrame = null;

                for (DependencyObject obj = VisualTreeHelper.GetParent(this); obj != null && mainFrame == null; mainFrame = obj as Frame, obj = VisualTreeHelper.GetParent(obj));
                if (mainFrame != null)
                {
                    mainFrame.Source = new Uri(e.Error == null ? "Page_Main.xaml" : "Page_Error.xaml", UriKind.Relative);
                }
            }
        }

        // Cancel
        private void CancelScanBtn_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before CancelAsync so that RunWorkerCompleted can recognise a user
            // cancel. Writing back the saved values undoes the reset done in DoWork.
            Properties.Settings.Default.BwCancelled = true;
            Properties.Settings.Default.FoundMachines = tempFound;
            Properties.Settings.Default.FoundMachinesCount = tempFoundCount;
            // Stop AutomaticScan if it is not already canceled
            if (MainWindow.ConfigClass.AutomaticScan.IsBusy == true)
            { 
                // Stop AutomaticScan
                MainWindow.ConfigClass.AutomaticScan.CancelAsync();
            }
            // The page leaves for the main page at once, without waiting for the worker to finish.
            Frame mainFrame = null;

            for (DependencyObject obj = VisualTreeHelper.GetParent(this); obj != null && mainFrame == null; mainFrame = obj as Frame, obj = VisualTreeHelper.GetParent(obj));
            if (mainFrame != null)
            {
                mainFrame.Source = new Uri("Page_Main.xaml", UriKind.Relative);
            }
        }
    }
}
