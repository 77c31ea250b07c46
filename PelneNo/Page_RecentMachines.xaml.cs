/*
 * Lists recently used machines from a JSON string kept in application settings, binding the parsed
 * values straight to a grid. The remove buttons write the choice into settings (a serialized ID,
 * or a remove-all flag) and then open a modal dialog owned by the page's window. The back button
 * finds the enclosing Frame and navigates it to the main page. Grid events keep the remove-all
 * button's state in step with the row count.
 */
using System;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using SNM = SnmpSharpNet;

using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using BCrypt.Net;
using System.Security.Cryptography;
using System.Diagnostics;

namespace PelneNo
{
    public partial class Page_RecentMachines : Page
    {
        /// <summary>
        /// Read once when the page is created, so later changes to the setting do not reach this
        /// field.
        /// </summary>
        public string recentMachines = PelneNo.Properties.Settings.Default.RecentMachines;        

        public Page_RecentMachines()
        {
            InitializeComponent();

            // The switch is static, so it quiets non-critical binding trace output for the whole
            // application, not only this page.
            PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Critical;

            // Untyped parsing yields JSON tokens that the grid binds to directly; an empty setting
            // parses to null and the grid shows no rows.
            dynamic values = JsonConvert.DeserializeObject(this.recentMachines);
            gridRecentMachines.ItemsSource = values;
           
        }        

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            Frame navigationFrame = null;
            // Climbs parents until the first Frame is found or the root is passed; with no Frame
            // above, the click does nothing.
            for (DependencyObject parent = VisualTreeHelper.GetParent(this); parent != null && navigationFrame == null; parent = VisualTreeHelper.GetParent(parent))
            {
                navigationFrame = parent as Frame;
            }
            if (navigationFrame != null)
            {
                navigationFrame.Source = new System.Uri("Page_Main.xaml", UriKind.Relative);
            }
        }


        private void RemoveMachine_Click(object sender, RoutedEventArgs e)
        {
            // Each row is a JSON token, so ToString gives its JSON text, which is parsed back into
            // a Machine.
            Machine machine = JsonConvert.DeserializeObject<Machine>(gridRecentMachines.SelectedItem.ToString());
            // The ID is stored in JSON form, so a string ID keeps its quotes while a number is
            // stored as plain digits.
            string id = JsonConvert.SerializeObject(machine.ID);            
            Properties.Settings.Default.MachineID = id;
            {
                    ModalWindow dialog = new ModalWindow
                    {
                        Owner = Window.GetWindow(this),
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    // The setting is written before this blocking call, so it is already in place
                    // for the whole time the dialog is open.
                    dialog.ShowDialog();
            }
        }

        private void RemoveAllMachinesBtn_Click(object sender, RoutedEventArgs e)
        {            
            {
                // This flag is set instead of a MachineID, marking the request as remove-all.
                Properties.Settings.Default.ActionAll = true;
                    ModalWindow dialog = new ModalWindow
                    {
                        Owner = Window.GetWindow(this),
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    dialog.ShowDialog();
            }
        }        

        private void gridRecentMachines_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            ShowHideElements();
        }

        private void gridRecentMachines_Loaded(object sender, RoutedEventArgs e)
        {
            ShowHideElements();
        }

        private void ShowHideElements()
        {
            // Exactly one row disables the remove-all button; zero or several rows enable it, and
            // both cases leave it visible.
            if (gridRecentMachines.Items.Count == 1)
            {
                RemoveAllMachinesBtn.Style = this.FindResource("StyledDisabledButton") as Style;
                RemoveAllMachinesBtn.IsEnabled = false;
                RemoveAllMachinesBtn.Visibility = Visibility.Visible;
            }
            else
            {
                RemoveAllMachinesBtn.Style = this.FindResource("StyledButton") as Style;
                RemoveAllMachinesBtn.IsEnabled = true;
                RemoveAllMachinesBtn.Visibility = Visibility.Visible;
            }            
        }
    }
}
