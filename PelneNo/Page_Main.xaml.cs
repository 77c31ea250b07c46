/*
 * Shows the found machines stored as JSON in Settings and starts the actions on them: an automatic
 * scan on another page, a manual rescan, validation before Page_MachineDetails, and the recent
 * machines page. Long steps run in workers from ServerProcess.StartWorker, which are kept in
 * MainWindow.ConfigClass. Their completion handlers run on the UI thread, hide the loading overlay
 * and reload the grid from FoundMachines, which the workers have rewritten.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace PelneNo
{
    public partial class Page_Main : Page
    {
        public Page_Main()
        {
            InitializeComponent();
            // After the first fill, the grid is filled again only when a worker ends, here after
            // AddMachines has set callback machines to status 3.
            ShowFoundMachines();
        }

        /// <summary>
        /// Coming back from Page_MachineDetails with Finished set, the page stays loading while the
        /// validated machines are added. Otherwise the overlay stays as the XAML has it.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.Finished)
            {
                // LoadingVisibility must hold a Visibility member name such as "Visible" or
                // "Hidden"; Enum.Parse throws on any other text.
                loading.Visibility = (Visibility)Enum.Parse(typeof(Visibility), Properties.Settings.Default.LoadingVisibility);
                MainWindow.ConfigClass.Finish = ServerProcess.StartWorker((s, args) => ServerProcess.AddMachines(), (s, args) =>
                {
                    // Finished and LoadingVisibility are reset only once AddMachines has ended, so
                    // the stored state keeps the page loading until then.
                    Properties.Settings.Default.Finished = false;
                    Properties.Settings.Default.LoadingVisibility = "Hidden";
                    loading.Visibility = Visibility.Hidden;
                    ShowFoundMachines();
                });
            }
        }

        private void ShowFoundMachines()
        {
            gridFoundMachines.ItemsSource = JsonConvert.DeserializeObject<IList<NewMachine>>(Properties.Settings.Default.FoundMachines);
            FoundMachinesCount.Text = Properties.Settings.Default.FoundMachinesCount.ToString();
        }

        private void ScanBtn_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("Page_LoadingAutoScan.xaml", UriKind.Relative));
        }

        private void RescanBtn_Click(object sender, RoutedEventArgs e)
        {
            loading.Visibility = Visibility.Visible;
            // The second worker starts only when the scan worker completes, so
            // UpdateErrorFoundMachines runs after the manual scan is done; each call gets its own
            // worker as the sender.
            MainWindow.ConfigClass.ManualScan = ServerProcess.StartWorker((s, args) => ARP_scan.Start_Scan("manual", (BackgroundWorker)s), (s, args) =>
            {
                MainWindow.ConfigClass.FinishManualScan = ServerProcess.StartWorker((s2, args2) => StartScanProcess.UpdateErrorFoundMachines((BackgroundWorker)s2), (s2, args2) =>
                {
                    loading.Visibility = Visibility.Hidden;
                    ShowFoundMachines();
                });
            });
        }

        private void AddMachinesBtn_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ConfigClass.ValidateMachines = ServerProcess.StartWorker((s, args) => args.Result = StartScanProcess.ValidateMachines(), (s, args) =>
            {
                // With no machine of status 1 there is nothing to walk through.
                if (args.Error == null && (bool)args.Result)
                {
                    NavigationService.Navigate(new Uri("Page_MachineDetails.xaml", UriKind.Relative));
                }
            });
        }

        private void RecentMachinesBtn_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("Page_RecentMachines.xaml", UriKind.Relative));
        }
    }
}
