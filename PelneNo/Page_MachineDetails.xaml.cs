/*
 * Shows one entry of the saved machine list, picked by Settings.WalkerNumber, and lets the user
 * fill in its address, town, country and microlocation, then step to the previous or next entry,
 * drop the entry, or finish. The constructor reads the list from the ValidatedMachines setting.
 * Each change is written back by ManipulateMachines_DoWork on a BackgroundWorker held in
 * MainWindow.ConfigClass.ManipulateMachines, which receives a MachineDataTemp snapshot of the form
 * taken on the UI thread. ManipulateMachines_RunWorkerCompleted then does one of three things: it
 * reloads the frame's content to show the entry at the updated WalkerNumber, it updates only the
 * Finish button after a checkbox save, or it returns to Page_Main.xaml after Finish. setBtnsState
 * decides which navigation buttons and which apply-to-following checkboxes can be used, while the
 * LoadingPage and CheckboxClicked settings carry state across the reload and the worker's
 * completion.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Media;
using Newtonsoft.Json;

namespace PelneNo
{
    public partial class Page_MachineDetails : Page
    {
        /// <summary>
        /// Copied from the shown entry's Skipped value and sent as _skipped by the Next, Previous,
        /// Finish and checkbox saves. SkipIteratorBtn_Click sends true instead, which makes the
        /// button save leave the entry at _walker out of the list.
        /// </summary>
        public bool skipped = false;
        /// <summary>
        /// True when the stored list had fewer than two incomplete entries as the page was built.
        /// It is computed once in the constructor and not refreshed after a checkbox save, and it
        /// lets setBtnsState offer Finish once the form itself is complete.
        /// </summary>
        public bool lastMissing = false;
        /// <summary>
        /// Set by each click handler just before its worker starts, and read in
        /// ManipulateMachines_RunWorkerCompleted: true leaves for the main page, false reloads or
        /// updates this page.
        /// </summary>
        public bool finished = false;

        /// <summary>
        /// Field initializers read this setting once, before the constructor body runs. Later saves
        /// change the setting but not this copy, so checkAllInputs, checkLastMissing and the worker
        /// read the setting directly instead.
        /// </summary>
        public string validatedMachines = Properties.Settings.Default.ValidatedMachines;
        /// <summary>
        /// JSON text for the country list, read once like the field above and bound to
        /// country_combobox in the constructor.
        /// </summary>
        public string countries = Properties.Settings.Default.Countries;

        /// <summary>
        /// Builds the page for the entry at WalkerNumber. The index must lie within the stored
        /// list, or the list indexer throws before the page exists. The read-only labels and the
        /// four editable fields are filled from that entry, then the toner panel, the position
        /// counter and lastMissing.
        /// </summary>
        public Page_MachineDetails()
        {
            // Creates the named controls from the XAML; every line below uses them, so this call
            // must stay first.
            this.InitializeComponent();

            // Without a target type, Json.NET returns a JToken, which is bound here directly as
            // the combobox's items.
            dynamic countriesJSON = Newtonsoft.Json.JsonConvert.DeserializeObject(countries);
            country_combobox.ItemsSource = countriesJSON;

            // Parsed from the copy taken in the field initializer; every line below reads the same
            // entry at WalkerNumber.
            IList<ValidatedMachine> validatedMachinesJSON = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<ValidatedMachine>>(validatedMachines);

            // Manufacturer, model, MAC and IP address go into display fields only; no save reads
            // them back from the controls, because DoWork copies them from the stored entry.
            ManufacturerValue.Text = validatedMachinesJSON[Properties.Settings.Default.WalkerNumber].Manufacturer;
            ModelValue.Text = validatedMachinesJSON[Properties.Settings.Default.WalkerNumber].Model;
            MACAddressValue.Text = validatedMachinesJSON[Properties.Settings.Default.WalkerNumber].MAC_address;
            IPAddressValue.Text = validatedMachinesJSON[Properties.Settings.Default.WalkerNumber].IP_address;

            // Address and town go into editable boxes, which the save handlers later read back
            // into MachineDataTemp.
            address_textbox.Text = validatedMachinesJSON[Properties.Settings.Default.WalkerNumber].Address;
            town_textbox.Text = validatedMachinesJSON[Properties.Settings.Default.WalkerNumber].Town;

            // An empty stored country leaves no selection, so SelectedIndex is -1, the value that
            // checkInputs, the save handlers and the focus logic all treat as no country chosen.
            // Otherwise Text is set to the stored name so the matching item can be selected.
            if (validatedMachinesJSON[Properties.Settings.Default.WalkerNumber].Country.ToString() != null && validatedMachinesJSON[Properties.Settings.Default.WalkerNumber].Country.ToString() != "")
            {
                country_combobox.Text = validatedMachinesJSON[Properties.Settings.Default.WalkerNumber].Country.ToString();
            }
            else
            {
                // Clears any selection explicitly so a refreshed page does not keep an earlier
                // country.
                country_combobox.SelectedIndex = -1;
            }

            // Microlocation is the fourth editable field; together with the other three it is what
            // checkInputs and checkAllInputs require to be non-empty.
            microlocation_textbox.Text = validatedMachinesJSON[Properties.Settings.Default.WalkerNumber].Microlocation;
            // Kept in the field so the later saves can send it back unchanged.
            skipped = validatedMachinesJSON[Properties.Settings.Default.WalkerNumber].Skipped;

            // Color is stored as a string: "1" shows the four-cartridge panel and "0" the single
            // black one. Any other value changes neither panel's visibility, so the XAML defaults
            // stay.
            if (validatedMachinesJSON[Properties.Settings.Default.WalkerNumber].Color == "1")
            {
                // The panel for the other kind is hidden, not collapsed, so it keeps its layout
                // space.
                monochromatic_machine.Visibility = Visibility.Hidden;
                color_machine.Visibility = Visibility.Visible;

                // Each image path is built from the colour name and the text of the status value,
                // so a CyanStatus whose text is 2 loads Resources/Cyan_2.png relative to the
                // application.
                cyan_image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Resources/Cyan_" + validatedMachinesJSON[Properties.Settings.Default.WalkerNumber].CyanStatus.ToString() + ".png", System.UriKind.Relative));
                magenta_image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Resources/Magenta_" + validatedMachinesJSON[Properties.Settings.Default.WalkerNumber].MagentaStatus.ToString() + ".png", System.UriKind.Relative));
                yellow_image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Resources/Yellow_" + validatedMachinesJSON[Properties.Settings.Default.WalkerNumber].YellowStatus.ToString() + ".png", System.UriKind.Relative));
                black_image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Resources/Black_" + validatedMachinesJSON[Properties.Settings.Default.WalkerNumber].BlackStatus.ToString() + ".png", System.UriKind.Relative));
            }
            else if (validatedMachinesJSON[Properties.Settings.Default.WalkerNumber].Color == "0")
            {
                // A monochrome machine uses only BlackStatus, shown in the single toner image.
                color_machine.Visibility = Visibility.Hidden;
                monochromatic_machine.Visibility = Visibility.Visible;

                // The path is built the same way as the black image in the colour panel, so both
                // panels share the Black_ image set.
                toner_image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Resources/Black_" + validatedMachinesJSON[Properties.Settings.Default.WalkerNumber].BlackStatus.ToString() + ".png", System.UriKind.Relative));
            }

            // WalkerNumber is zero-based, so the first entry shows as 1 of ValidatedMachinesCount.
            MachineIteratorCurrentMessage.Text = (Properties.Settings.Default.WalkerNumber + 1).ToString();
            // The total comes from the saved count, which DoWork keeps equal to the list length
            // after each save.
            MachineIteratorAllMessage.Text = Properties.Settings.Default.ValidatedMachinesCount.ToString();

            // Computed once here from the saved list; setBtnsState reads it on every edit without
            // recomputing.
            lastMissing = checkLastMissing();
        }

        /// <summary>
        /// Runs after the page is in the visual tree. Focus goes to the first empty text box, then
        /// LoadingPage is cleared so the user's later country selections move focus again. Finally
        /// the buttons are set with load true, which judges Finish by the whole saved list rather
        /// than only by the form.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is set only once the page is loaded, when the text boxes can take focus.
            setFocusState();
            // Cleared only after construction, because the constructor's country selection has
            // already run while the flag was set by the reload.
            Properties.Settings.Default.LoadingPage = false;

            // load true marks the one call that may consult checkAllInputs; all edit handlers pass
            // false.
            setBtnsState(true);
        }

        /// <summary>
        /// Leaves for the main page without saving the form. It walks up the visual tree to the
        /// nearest hosting Frame and sets its Source; if the page is not inside a Frame, nothing
        /// happens.
        /// </summary>
        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            // The same Frame lookup is repeated in ManipulateMachines_RunWorkerCompleted for both
            // the reload and the finish.
            Frame parent_frame = null;
            DependencyObject obj = VisualTreeHelper.GetParent(this);

            // Each step moves one parent up; the loop stops at the first Frame or at the top of
            // the tree, where GetParent returns null.
            while (obj != null && parent_frame == null)
            {
                parent_frame = obj as Frame;

                obj = VisualTreeHelper.GetParent(obj);
            }

            if (parent_frame != null)
            {
                // Setting Source navigates the frame away, so any typed but unsaved values on this
                // page are lost.
                parent_frame.Source = new Uri("Page_Main.xaml", UriKind.Relative);
            }
        }

        /// <summary>
        /// Shared by the address, town and microlocation boxes, told apart by control Name. With
        /// more than one machine, a box's apply-to-following checkbox is usable only while the box
        /// has text, and emptying the box unticks and disables it. With a single machine there are
        /// no following entries, so all four checkboxes are unticked and disabled.
        /// </summary>
        private void textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox activeTextbox = (TextBox)sender;

            // ValidatedMachinesCount, not the page's own list, decides here whether other entries
            // exist that a checkbox could write to.
            if (Properties.Settings.Default.ValidatedMachinesCount > 1)
            {
                if (activeTextbox.Name == "address_textbox")
                {
                    if (activeTextbox.Text.Length > 0)
                    {
                        address_checkbox.IsEnabled = true;
                    }
                    else
                    {
                        // Setting IsChecked from code does not raise Click, so this unticking
                        // starts no save and the later entries keep their stored values.
                        address_checkbox.IsChecked = false;
                        address_checkbox.IsEnabled = false;
                    }
                }
                else if (activeTextbox.Name == "town_textbox")
                {
                    if (activeTextbox.Text.Length > 0)
                    {
                        town_checkbox.IsEnabled = true;
                    }
                    else
                    {
                        town_checkbox.IsChecked = false;
                        town_checkbox.IsEnabled = false;
                    }
                }
                else if (activeTextbox.Name == "microlocation_textbox")
                {
                    if (activeTextbox.Text.Length > 0)
                    {
                        microlocation_checkbox.IsEnabled = true;
                    }
                    else
                    {
                        microlocation_checkbox.IsChecked = false;
                        microlocation_checkbox.IsEnabled = false;
                    }
                }
            }
            else
            {
                // The country checkbox is included here although no text box belongs to it, so a
                // single-machine page never offers any of the four.
                address_checkbox.IsChecked = false;
                address_checkbox.IsEnabled = false;
                town_checkbox.IsChecked = false;
                town_checkbox.IsEnabled = false;
                country_checkbox.IsChecked = false;
                country_checkbox.IsEnabled = false;
                microlocation_checkbox.IsChecked = false;
                microlocation_checkbox.IsEnabled = false;
            }

            // Runs with load false, so the buttons follow the form as typed rather than the stored
            // list.
            setBtnsState(false);
        }

        /// <summary>
        /// Enter in a non-empty box moves to the next empty field, checking the other fields in a
        /// fixed round: address, town, country, microlocation, then back to address. The country is
        /// reached by opening its drop-down rather than by focusing it. When every other field is
        /// filled, focus stays where it is.
        /// </summary>
        private void textbox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox activeTextbox = (TextBox)sender;

                // Example: Enter in address with town filled and no country chosen opens the
                // country list; with a country chosen but microlocation empty, it focuses
                // microlocation instead.
                if (activeTextbox.Name == "address_textbox" && activeTextbox.Text.Length > 0)
                {
                    if (town_textbox.Text.Length == 0)
                    {
                        town_textbox.Focus();
                    }
                    else if (country_combobox.SelectedIndex == -1)
                    {
                        country_combobox.IsDropDownOpen = true;
                    }
                    else if (microlocation_textbox.Text.Length == 0)
                    {
                        microlocation_textbox.Focus();
                    }
                }
                else if (activeTextbox.Name == "town_textbox" && activeTextbox.Text.Length > 0)
                {
                    if (country_combobox.SelectedIndex == -1)
                    {
                        country_combobox.IsDropDownOpen = true;
                    }
                    else if (microlocation_textbox.Text.Length == 0)
                    {
                        microlocation_textbox.Focus();
                    }
                    else if (address_textbox.Text.Length == 0)
                    {
                        address_textbox.Focus();
                    }
                }
                else if (activeTextbox.Name == "microlocation_textbox" && activeTextbox.Text.Length > 0)
                {
                    if (address_textbox.Text.Length == 0)
                    {
                        address_textbox.Focus();
                    }
                    else if (town_textbox.Text.Length == 0)
                    {
                        town_textbox.Focus();
                    }
                    else if (country_combobox.SelectedIndex == -1)
                    {
                        country_combobox.IsDropDownOpen = true;
                    }
                }

                // Runs for every Enter, even when the box is empty and focus did not move.
                setBtnsState(false);
            }
        }

        /// <summary>
        /// After a country is picked, focus moves to the first empty field among microlocation,
        /// address and town. While LoadingPage is set, the selection comes from the constructor of
        /// a reloaded page, so focus is left alone. The buttons are updated in both cases,
        /// including when the selection is cleared to -1.
        /// </summary>
        private void combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox activeCombobox = (ComboBox)sender;

            // Both conditions are needed: -1 means the selection was cleared, and LoadingPage
            // means the page itself made the selection.
            if (activeCombobox.SelectedIndex != -1 && !Properties.Settings.Default.LoadingPage)
            {
                if (microlocation_textbox.Text.Length == 0)
                {
                    microlocation_textbox.Focus();
                }
                else if (address_textbox.Text.Length == 0)
                {
                    address_textbox.Focus();
                }
                else if (town_textbox.Text.Length == 0)
                {
                    town_textbox.Focus();
                }
            }

            // Runs outside the condition, so a cleared country also withdraws Next or Finish
            // through checkInputs.
            setBtnsState(false);
        }

        /// <summary>
        /// Ticking a checkbox copies one field from the form into this entry and every later one;
        /// unticking clears that field to an empty string in the same entries. The save starts at
        /// once on the worker, and the field is named by the checkbox's Name, which
        /// ManipulateMachines_DoWork compares against the four control names. WalkerNumber does not
        /// change.
        /// </summary>
        private void checkbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox activeCheckbox = (CheckBox)sender;

            // The form is copied on the UI thread because the worker must not read controls.
            MachineDataTemp machineData = new MachineDataTemp();
            machineData._object = "checkbox";
            // DoWork matches this exact control Name to choose the field, so renaming a checkbox
            // in the XAML stops its save from changing anything.
            machineData._objectName = activeCheckbox.Name;

            if (activeCheckbox.IsChecked.Value)
            {
                machineData._checkboxChecked = true;
            }
            else
            {
                machineData._checkboxChecked = false;
            }

            // The current index marks where the rewrite starts; entries before it are copied
            // unchanged.
            machineData._walker = Properties.Settings.Default.WalkerNumber;
            machineData._address = address_textbox.Text;
            machineData._town = town_textbox.Text;

            // SelectedIndex -1 means no country, and an empty string is sent, the same value that
            // checkAllInputs treats as missing.
            if (country_combobox.SelectedIndex != -1)
            {
                machineData._country = country_combobox.Text;
            }
            else
            {
                machineData._country = "";
            }

            machineData._microlocation = microlocation_textbox.Text;
            // Sent as loaded, because DoWork rebuilds entries on the checkbox path only when this
            // is false.
            machineData._skipped = skipped;

            try
            {
                // finished false together with CheckboxClicked true makes the completion handler
                // update only the Finish button instead of reloading, so the form keeps the user's
                // other edits.
                finished = false;

                Properties.Settings.Default.CheckboxClicked = true;

                // Each click puts a new worker into the shared ConfigClass slot. DoWork reads
                // cancellation from that slot, so it checks the most recently started worker.
                MainWindow.ConfigClass.ManipulateMachines = new System.ComponentModel.BackgroundWorker();
                MainWindow.ConfigClass.ManipulateMachines.DoWork += new System.ComponentModel.DoWorkEventHandler(ManipulateMachines_DoWork);
                MainWindow.ConfigClass.ManipulateMachines.WorkerSupportsCancellation = true;
                MainWindow.ConfigClass.ManipulateMachines.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(ManipulateMachines_RunWorkerCompleted);
                // The snapshot travels as DoWorkEventArgs.Argument. An exception while starting is
                // swallowed and nothing is saved.
                MainWindow.ConfigClass.ManipulateMachines.RunWorkerAsync(machineData);
            }
            catch
            {
                ;
            }
        }

        private void SkipIteratorBtn_Click(object sender, RoutedEventArgs e)
        {
            // Disabled until the page reloads, so a second click can't drop the entry that moves
            // into its place.
            SkipIteratorBtn.IsEnabled = false;

            // The snapshot is built like the other button saves, but with _skipped set to true, so
            // DoWork removes the entry at _walker from the list.
            MachineDataTemp machineData = new MachineDataTemp();
            machineData._object = "button";
            machineData._objectName = "";
            machineData._checkboxChecked = false;

            // WalkerNumber is not changed here. After the removal, the entry that followed moves
            // into this index and the reload shows it; if the removed entry was last, DoWork steps
            // WalkerNumber back by one.
            machineData._walker = Properties.Settings.Default.WalkerNumber;
            machineData._address = address_textbox.Text;
            machineData._town = town_textbox.Text;

            if (country_combobox.SelectedIndex != -1)
            {
                machineData._country = country_combobox.Text;
            }
            else
            {
                machineData._country = "";
            }

            // The form values are still sent, but because the entry is left out, none of them are
            // stored.
            machineData._microlocation = microlocation_textbox.Text;
            machineData._skipped = true;

            try
            {
                // CheckboxClicked is not set, so the completion handler reloads the page at the
                // current WalkerNumber.
                finished = false;

                MainWindow.ConfigClass.ManipulateMachines = new System.ComponentModel.BackgroundWorker();
                MainWindow.ConfigClass.ManipulateMachines.DoWork += new System.ComponentModel.DoWorkEventHandler(ManipulateMachines_DoWork);
                MainWindow.ConfigClass.ManipulateMachines.WorkerSupportsCancellation = true;
                MainWindow.ConfigClass.ManipulateMachines.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(ManipulateMachines_RunWorkerCompleted);
                MainWindow.ConfigClass.ManipulateMachines.RunWorkerAsync(machineData);
            }
            catch
            {
                ;
            }
        }

        private void PreviousIteratorBtn_Click(object sender, RoutedEventArgs e)
        {
            // Disabled until the page reloads, so a second click can't save this page into the entry
            // before.
            PreviousIteratorBtn.IsEnabled = false;

            // Saves the form into the current entry and then shows the one before it.
            MachineDataTemp machineData = new MachineDataTemp();
            machineData._object = "button";
            machineData._objectName = "";
            machineData._checkboxChecked = false;

            // The snapshot keeps the old index, so the save goes to the entry being left.
            machineData._walker = Properties.Settings.Default.WalkerNumber;
            machineData._address = address_textbox.Text;
            machineData._town = town_textbox.Text;

            if (country_combobox.SelectedIndex != -1)
            {
                machineData._country = country_combobox.Text;
            }
            else
            {
                machineData._country = "";
            }

            machineData._microlocation = microlocation_textbox.Text;
            // The loaded Skipped value is passed on; with false, DoWork stores the form into the
            // entry at _walker.
            machineData._skipped = skipped;

            // Decremented on the UI thread before the worker starts, so the reload after the save
            // shows the earlier entry. Example: at walker 3, the form is written to entry 3 and
            // the page then shows entry 2. setBtnsState enables Previous only past index 0, so
            // this cannot go below zero from the button.
            Properties.Settings.Default.WalkerNumber--;

            try
            {
                // Cleared so the completion handler reloads this page instead of leaving it.
                finished = false;

                MainWindow.ConfigClass.ManipulateMachines = new System.ComponentModel.BackgroundWorker();
                MainWindow.ConfigClass.ManipulateMachines.DoWork += new System.ComponentModel.DoWorkEventHandler(ManipulateMachines_DoWork);
                MainWindow.ConfigClass.ManipulateMachines.WorkerSupportsCancellation = true;
                MainWindow.ConfigClass.ManipulateMachines.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(ManipulateMachines_RunWorkerCompleted);
                MainWindow.ConfigClass.ManipulateMachines.RunWorkerAsync(machineData);
            }
            catch
            {
                ;
            }
        }

        private void NextIteratorBtn_Click(object sender, RoutedEventArgs e)
        {
            // Disabled until the page reloads, so a second click can't save this page into the entry
            // after.
            NextIteratorBtn.IsEnabled = false;

            // Saves the form into the current entry and then shows the next one.
            MachineDataTemp machineData = new MachineDataTemp();
            machineData._object = "button";
            machineData._objectName = "";
            machineData._checkboxChecked = false;

            // Captured before the increment below, so the save targets the entry being left, not
            // the next one.
            machineData._walker = Properties.Settings.Default.WalkerNumber;
            machineData._address = address_textbox.Text;
            machineData._town = town_textbox.Text;

            if (country_combobox.SelectedIndex != -1)
            {
                machineData._country = country_combobox.Text;
            }
            else
            {
                machineData._country = "";
            }

            machineData._microlocation = microlocation_textbox.Text;
            machineData._skipped = skipped;

            // Example: with five entries at walker 1, the form is saved to entry 1 and the reload
            // shows entry 2, labelled 3 of 5. Next is enabled only while walker + 1 is below the
            // count, so the new index stays inside the list.
            Properties.Settings.Default.WalkerNumber++;

            try
            {
                // Reload rather than finish, so the page is rebuilt for the new index once the
                // save is in settings.
                finished = false;

                MainWindow.ConfigClass.ManipulateMachines = new System.ComponentModel.BackgroundWorker();
                MainWindow.ConfigClass.ManipulateMachines.DoWork += new System.ComponentModel.DoWorkEventHandler(ManipulateMachines_DoWork);
                MainWindow.ConfigClass.ManipulateMachines.WorkerSupportsCancellation = true;
                MainWindow.ConfigClass.ManipulateMachines.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(ManipulateMachines_RunWorkerCompleted);
                MainWindow.ConfigClass.ManipulateMachines.RunWorkerAsync(machineData);
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Saves the form into the current entry, as Next does, but without moving WalkerNumber.
        /// With finished true, the completion handler leaves for the main page instead of
        /// reloading.
        /// </summary>
        private void FinishBtn_Click(object sender, RoutedEventArgs e)
        {
            MachineDataTemp machineData = new MachineDataTemp();
            machineData._object = "button";
            machineData._objectName = "";
            machineData._checkboxChecked = false;

            // The current index is both the save target and the one left in settings when the main
            // page opens.
            machineData._walker = Properties.Settings.Default.WalkerNumber;
            machineData._address = address_textbox.Text;
            machineData._town = town_textbox.Text;

            if (country_combobox.SelectedIndex != -1)
            {
                machineData._country = country_combobox.Text;
            }
            else
            {
                machineData._country = "";
            }

            machineData._microlocation = microlocation_textbox.Text;
            machineData._skipped = skipped;

            try
            {
                // Set inside the try just before the worker starts; the completion handler reads
                // it after the save to choose the main page.
                finished = true;

                MainWindow.ConfigClass.ManipulateMachines = new System.ComponentModel.BackgroundWorker();
                MainWindow.ConfigClass.ManipulateMachines.DoWork += new System.ComponentModel.DoWorkEventHandler(ManipulateMachines_DoWork);
                MainWindow.ConfigClass.ManipulateMachines.WorkerSupportsCancellation = true;
                MainWindow.ConfigClass.ManipulateMachines.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(ManipulateMachines_RunWorkerCompleted);
                MainWindow.ConfigClass.ManipulateMachines.RunWorkerAsync(machineData);
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// True only when the form holds all four values: non-empty address, town and microlocation
        /// text, and a chosen country. It looks only at the controls, never at the saved list.
        /// </summary>
        private bool checkInputs()
        {
            // Each check below can only clear the flag, so the result is true only if none of them
            // finds a gap.
            bool isInputs = true;

            if (address_textbox.Text.Length == 0)
            {
                isInputs = false;
            }

            if (town_textbox.Text.Length == 0)
            {
                isInputs = false;
            }

            if (country_combobox.SelectedIndex == -1)
            {
                isInputs = false;
            }

            if (microlocation_textbox.Text.Length == 0)
            {
                isInputs = false;
            }

            if (isInputs)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the saved list fresh from settings, so it sees saves made since the page was
        /// built. Returns true when every entry not marked Skipped has all four place fields
        /// non-empty; an empty list gives true.
        /// </summary>
        private bool checkAllInputs()
        {
            bool isInputs = true;
            IList<ValidatedMachine> validatedMachinesJSON = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<ValidatedMachine>>(Properties.Settings.Default.ValidatedMachines);

            for (int i = 0; i < validatedMachinesJSON.Count; i++)
            {
                // Entries marked Skipped are ignored whatever they hold, so they never block
                // Finish.
                if (!validatedMachinesJSON[i].Skipped)
                {
                    // A missing value here means an exact empty string, which is what the save
                    // handlers send for an unchosen country and what an unticked checkbox writes.
                    if (validatedMachinesJSON[i].Address == "" || validatedMachinesJSON[i].Town == "" || validatedMachinesJSON[i].Country == "" || validatedMachinesJSON[i].Microlocation == "")
                    {
                        isInputs = false;
                    }
                }
            }

            if (isInputs)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Decides from the entry's position, the form and the saved list which of Skip, Previous,
        /// Next and Finish are shown and enabled, and which apply-to-following checkboxes can be
        /// used. load true comes only from Page_Loaded and judges Finish by the whole saved list;
        /// load false comes from edits and judges by the form plus lastMissing. With several
        /// entries, Skip is always enabled, Previous only past index 0, and Next never on the last
        /// entry. Each state is paired with a style resource found by FindResource, which throws if
        /// the key is missing.
        /// </summary>
        private void setBtnsState(bool load)
        {
            // A single entry has nowhere to step to, so only Finish is handled, in the final else.
            if (Properties.Settings.Default.ValidatedMachinesCount > 1)
            {
                if (load)
                {
                    // Some non-skipped saved entry still lacks a place field, so Finish stays
                    // hidden unless this is the last entry and the checks below allow it.
                    if (!checkAllInputs())
                    {
                        SkipIteratorBtn.IsEnabled = true;
                        SkipIteratorBtn.Visibility = Visibility.Visible;

                        // At index 0 the Previous button stays visible but disabled and restyled,
                        // so the layout does not shift.
                        if (Properties.Settings.Default.WalkerNumber > 0)
                        {
                            PreviousIteratorBtn.Style = this.FindResource("StyledIteratorButton") as Style;
                            PreviousIteratorBtn.IsEnabled = true;
                            PreviousIteratorBtn.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            PreviousIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                            PreviousIteratorBtn.IsEnabled = false;
                            PreviousIteratorBtn.Visibility = Visibility.Visible;
                        }

                        // Not the last entry: Next also saves the form, so it is enabled only when
                        // the form is complete.
                        if (Properties.Settings.Default.WalkerNumber + 1 < Properties.Settings.Default.ValidatedMachinesCount)
                        {
                            if (checkInputs())
                            {
                                NextIteratorBtn.Style = this.FindResource("StyledIteratorButton") as Style;
                                NextIteratorBtn.IsEnabled = true;
                                NextIteratorBtn.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                NextIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                                NextIteratorBtn.IsEnabled = false;
                                NextIteratorBtn.Visibility = Visibility.Visible;
                            }

                            // Hidden as well as disabled, because saved entries are still
                            // incomplete and this is not the last one.
                            FinishBtn.Style = this.FindResource("StyledDisabledButton") as Style;
                            FinishBtn.IsEnabled = false;
                            FinishBtn.Visibility = Visibility.Hidden;

                            // Each checkbox is unticked and made usable only when its field has a
                            // value. An empty field's checkbox keeps whatever state
                            // textbox_TextChanged gave it.
                            if (address_textbox.Text.Length > 0)
                            {
                                address_checkbox.IsChecked = false;
                                address_checkbox.IsEnabled = true;
                            }

                            if (town_textbox.Text.Length > 0)
                            {
                                town_checkbox.IsChecked = false;
                                town_checkbox.IsEnabled = true;
                            }

                            if (country_combobox.SelectedIndex != -1)
                            {
                                country_checkbox.IsChecked = false;
                                country_checkbox.IsEnabled = true;
                            }

                            if (microlocation_textbox.Text.Length > 0)
                            {
                                microlocation_checkbox.IsChecked = false;
                                microlocation_checkbox.IsEnabled = true;
                            }
                        }
                        else
                        {
                            // Last entry: Finish is offered when the form is complete and the list
                            // had at most one incomplete entry when the page was built.
                            if (checkInputs() && lastMissing)
                            {
                                if (Properties.Settings.Default.WalkerNumber + 1 < Properties.Settings.Default.ValidatedMachinesCount)
                                {
                                    SkipIteratorBtn.IsEnabled = true;
                                    SkipIteratorBtn.Visibility = Visibility.Visible;

                                    if (Properties.Settings.Default.WalkerNumber > 0)
                                    {
                                        PreviousIteratorBtn.Style = this.FindResource("StyledIteratorButton") as Style;
                                        PreviousIteratorBtn.IsEnabled = true;
                                        PreviousIteratorBtn.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        PreviousIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                                        PreviousIteratorBtn.IsEnabled = false;
                                        PreviousIteratorBtn.Visibility = Visibility.Visible;
                                    }

                                    NextIteratorBtn.Style = this.FindResource("StyledIteratorButton") as Style;
                                    NextIteratorBtn.IsEnabled = true;
                                    NextIteratorBtn.Visibility = Visibility.Visible;

                                    FinishBtn.Style = this.FindResource("StyledButton") as Style;
                                    FinishBtn.IsEnabled = true;
                                    FinishBtn.Visibility = Visibility.Visible;

                                    if (address_textbox.Text.Length > 0)
                                    {
                                        address_checkbox.IsChecked = false;
                                        address_checkbox.IsEnabled = true;
                                    }

                                    if (town_textbox.Text.Length > 0)
                                    {
                                        town_checkbox.IsChecked = false;
                                        town_checkbox.IsEnabled = true;
                                    }

                                    if (country_combobox.SelectedIndex != -1)
                                    {
                                        country_checkbox.IsChecked = false;
                                        country_checkbox.IsEnabled = true;
                                    }

                                    if (microlocation_textbox.Text.Length > 0)
                                    {
                                        microlocation_checkbox.IsChecked = false;
                                        microlocation_checkbox.IsEnabled = true;
                                    }
                                }
                                else
                                {
                                    // On the last entry there is nothing after it, so Next is
                                    // disabled and Finish is enabled to save the form and leave.
                                    SkipIteratorBtn.IsEnabled = true;
                                    SkipIteratorBtn.Visibility = Visibility.Visible;

                                    if (Properties.Settings.Default.WalkerNumber > 0)
                                    {
                                        PreviousIteratorBtn.Style = this.FindResource("StyledIteratorButton") as Style;
                                        PreviousIteratorBtn.IsEnabled = true;
                                        PreviousIteratorBtn.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        PreviousIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                                        PreviousIteratorBtn.IsEnabled = false;
                                        PreviousIteratorBtn.Visibility = Visibility.Visible;
                                    }

                                    NextIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                                    NextIteratorBtn.IsEnabled = false;
                                    NextIteratorBtn.Visibility = Visibility.Visible;

                                    FinishBtn.Style = this.FindResource("StyledButton") as Style;
                                    FinishBtn.IsEnabled = true;
                                    FinishBtn.Visibility = Visibility.Visible;

                                    address_checkbox.IsChecked = false;
                                    address_checkbox.IsEnabled = false;
                                    town_checkbox.IsChecked = false;
                                    town_checkbox.IsEnabled = false;
                                    country_checkbox.IsChecked = false;
                                    country_checkbox.IsEnabled = false;
                                    microlocation_checkbox.IsChecked = false;
                                    microlocation_checkbox.IsEnabled = false;
                                }
                            }
                            else
                            {
                                // The form is incomplete or the list had other gaps, so on the
                                // last entry neither Next nor Finish is available, and only Skip
                                // or Previous remain.
                                SkipIteratorBtn.IsEnabled = true;
                                SkipIteratorBtn.Visibility = Visibility.Visible;

                                if (Properties.Settings.Default.WalkerNumber > 0)
                                {
                                    PreviousIteratorBtn.Style = this.FindResource("StyledIteratorButton") as Style;
                                    PreviousIteratorBtn.IsEnabled = true;
                                    PreviousIteratorBtn.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    PreviousIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                                    PreviousIteratorBtn.IsEnabled = false;
                                    PreviousIteratorBtn.Visibility = Visibility.Visible;
                                }

                                NextIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                                NextIteratorBtn.IsEnabled = false;
                                NextIteratorBtn.Visibility = Visibility.Visible;

                                FinishBtn.Style = this.FindResource("StyledDisabledButton") as Style;
                                FinishBtn.IsEnabled = false;
                                FinishBtn.Visibility = Visibility.Hidden;
                            }

                            // On the last entry there are no later entries to write to, so all
                            // four checkboxes are unticked and disabled, whichever branch ran
                            // above.
                            address_checkbox.IsChecked = false;
                            address_checkbox.IsEnabled = false;
                            town_checkbox.IsChecked = false;
                            town_checkbox.IsEnabled = false;
                            country_checkbox.IsChecked = false;
                            country_checkbox.IsEnabled = false;
                            microlocation_checkbox.IsChecked = false;
                            microlocation_checkbox.IsEnabled = false;
                        }
                    }
                    else
                    {
                        // Every non-skipped saved entry is already complete, so Finish is offered
                        // on any entry; Next is enabled here without checking the form.
                        if (Properties.Settings.Default.WalkerNumber + 1 < Properties.Settings.Default.ValidatedMachinesCount)
                        {
                            SkipIteratorBtn.IsEnabled = true;
                            SkipIteratorBtn.Visibility = Visibility.Visible;

                            if (Properties.Settings.Default.WalkerNumber > 0)
                            {
                                PreviousIteratorBtn.Style = this.FindResource("StyledIteratorButton") as Style;
                                PreviousIteratorBtn.IsEnabled = true;
                                PreviousIteratorBtn.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                PreviousIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                                PreviousIteratorBtn.IsEnabled = false;
                                PreviousIteratorBtn.Visibility = Visibility.Visible;
                            }

                            NextIteratorBtn.Style = this.FindResource("StyledIteratorButton") as Style;
                            NextIteratorBtn.IsEnabled = true;
                            NextIteratorBtn.Visibility = Visibility.Visible;

                            // Visible even mid-list, since leaving now would store nothing that is
                            // still missing.
                            FinishBtn.Style = this.FindResource("StyledButton") as Style;
                            FinishBtn.IsEnabled = true;
                            FinishBtn.Visibility = Visibility.Visible;

                            // As in the incomplete case, filled fields get usable, unticked
                            // checkboxes, because later entries exist.
                            if (address_textbox.Text.Length > 0)
                            {
                                address_checkbox.IsChecked = false;
                                address_checkbox.IsEnabled = true;
                            }

                            if (town_textbox.Text.Length > 0)
                            {
                                town_checkbox.IsChecked = false;
                                town_checkbox.IsEnabled = true;
                            }

                            if (country_combobox.SelectedIndex != -1)
                            {
                                country_checkbox.IsChecked = false;
                                country_checkbox.IsEnabled = true;
                            }

                            if (microlocation_textbox.Text.Length > 0)
                            {
                                microlocation_checkbox.IsChecked = false;
                                microlocation_checkbox.IsEnabled = true;
                            }
                        }
                        else
                        {
                            // The last entry of a complete list: Next is disabled and Finish
                            // enabled, with no checkboxes since nothing follows.
                            SkipIteratorBtn.IsEnabled = true;
                            SkipIteratorBtn.Visibility = Visibility.Visible;

                            if (Properties.Settings.Default.WalkerNumber > 0)
                            {
                                PreviousIteratorBtn.Style = this.FindResource("StyledIteratorButton") as Style;
                                PreviousIteratorBtn.IsEnabled = true;
                                PreviousIteratorBtn.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                PreviousIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                                PreviousIteratorBtn.IsEnabled = false;
                                PreviousIteratorBtn.Visibility = Visibility.Visible;
                            }

                            NextIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                            NextIteratorBtn.IsEnabled = false;
                            NextIteratorBtn.Visibility = Visibility.Visible;

                            FinishBtn.Style = this.FindResource("StyledButton") as Style;
                            FinishBtn.IsEnabled = true;
                            FinishBtn.Visibility = Visibility.Visible;

                            address_checkbox.IsChecked = false;
                            address_checkbox.IsEnabled = false;
                            town_checkbox.IsChecked = false;
                            town_checkbox.IsEnabled = false;
                            country_checkbox.IsChecked = false;
                            country_checkbox.IsEnabled = false;
                            microlocation_checkbox.IsChecked = false;
                            microlocation_checkbox.IsEnabled = false;
                        }
                    }
                }
                else
                {
                    // After an edit, with load false, the saved list is not re-read; Finish is
                    // judged from the form and lastMissing, which lets a finished form unlock
                    // Finish before any save.
                    if (checkInputs() && lastMissing)
                    {
                        if (Properties.Settings.Default.WalkerNumber + 1 < Properties.Settings.Default.ValidatedMachinesCount)
                        {
                            SkipIteratorBtn.IsEnabled = true;
                            SkipIteratorBtn.Visibility = Visibility.Visible;

                            if (Properties.Settings.Default.WalkerNumber > 0)
                            {
                                PreviousIteratorBtn.Style = this.FindResource("StyledIteratorButton") as Style;
                                PreviousIteratorBtn.IsEnabled = true;
                                PreviousIteratorBtn.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                PreviousIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                                PreviousIteratorBtn.IsEnabled = false;
                                PreviousIteratorBtn.Visibility = Visibility.Visible;
                            }

                            // Form complete and at most one gap in the list when the page was
                            // built, so both Next and Finish are offered mid-list.
                            NextIteratorBtn.Style = this.FindResource("StyledIteratorButton") as Style;
                            NextIteratorBtn.IsEnabled = true;
                            NextIteratorBtn.Visibility = Visibility.Visible;

                            FinishBtn.Style = this.FindResource("StyledButton") as Style;
                            FinishBtn.IsEnabled = true;
                            FinishBtn.Visibility = Visibility.Visible;

                            if (address_textbox.Text.Length > 0)
                            {
                                address_checkbox.IsChecked = false;
                                address_checkbox.IsEnabled = true;
                            }

                            if (town_textbox.Text.Length > 0)
                            {
                                town_checkbox.IsChecked = false;
                                town_checkbox.IsEnabled = true;
                            }

                            if (country_combobox.SelectedIndex != -1)
                            {
                                country_checkbox.IsChecked = false;
                                country_checkbox.IsEnabled = true;
                            }

                            if (microlocation_textbox.Text.Length > 0)
                            {
                                microlocation_checkbox.IsChecked = false;
                                microlocation_checkbox.IsEnabled = true;
                            }
                        }
                        else
                        {
                            // Same conditions on the last entry: Finish is enabled, Next disabled,
                            // and the checkboxes are off because no entries follow.
                            SkipIteratorBtn.IsEnabled = true;
                            SkipIteratorBtn.Visibility = Visibility.Visible;

                            if (Properties.Settings.Default.WalkerNumber > 0)
                            {
                                PreviousIteratorBtn.Style = this.FindResource("StyledIteratorButton") as Style;
                                PreviousIteratorBtn.IsEnabled = true;
                                PreviousIteratorBtn.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                PreviousIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                                PreviousIteratorBtn.IsEnabled = false;
                                PreviousIteratorBtn.Visibility = Visibility.Visible;
                            }

                            NextIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                            NextIteratorBtn.IsEnabled = false;
                            NextIteratorBtn.Visibility = Visibility.Visible;

                            FinishBtn.Style = this.FindResource("StyledButton") as Style;
                            FinishBtn.IsEnabled = true;
                            FinishBtn.Visibility = Visibility.Visible;

                            address_checkbox.IsChecked = false;
                            address_checkbox.IsEnabled = false;
                            town_checkbox.IsChecked = false;
                            town_checkbox.IsEnabled = false;
                            country_checkbox.IsChecked = false;
                            country_checkbox.IsEnabled = false;
                            microlocation_checkbox.IsChecked = false;
                            microlocation_checkbox.IsEnabled = false;
                        }
                    }
                    else if (checkInputs())
                    {
                        if (Properties.Settings.Default.WalkerNumber + 1 < Properties.Settings.Default.ValidatedMachinesCount)
                        {
                            SkipIteratorBtn.IsEnabled = true;
                            SkipIteratorBtn.Visibility = Visibility.Visible;

                            if (Properties.Settings.Default.WalkerNumber > 0)
                            {
                                PreviousIteratorBtn.Style = this.FindResource("StyledIteratorButton") as Style;
                                PreviousIteratorBtn.IsEnabled = true;
                                PreviousIteratorBtn.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                PreviousIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                                PreviousIteratorBtn.IsEnabled = false;
                                PreviousIteratorBtn.Visibility = Visibility.Visible;
                            }

                            NextIteratorBtn.Style = this.FindResource("StyledIteratorButton") as Style;
                            NextIteratorBtn.IsEnabled = true;
                            NextIteratorBtn.Visibility = Visibility.Visible;

                            // Hidden because lastMissing is false, even though this entry's form
                            // is complete.
                            FinishBtn.Style = this.FindResource("StyledDisabledButton") as Style;
                            FinishBtn.IsEnabled = false;
                            FinishBtn.Visibility = Visibility.Hidden;

                            if (address_textbox.Text.Length > 0)
                            {
                                address_checkbox.IsChecked = false;
                                address_checkbox.IsEnabled = true;
                            }

                            if (town_textbox.Text.Length > 0)
                            {
                                town_checkbox.IsChecked = false;
                                town_checkbox.IsEnabled = true;
                            }

                            if (country_combobox.SelectedIndex != -1)
                            {
                                country_checkbox.IsChecked = false;
                                country_checkbox.IsEnabled = true;
                            }

                            if (microlocation_textbox.Text.Length > 0)
                            {
                                microlocation_checkbox.IsChecked = false;
                                microlocation_checkbox.IsEnabled = true;
                            }
                        }
                        else
                        {
                            // On the last entry with other gaps in the list, only Skip and
                            // Previous remain usable.
                            SkipIteratorBtn.IsEnabled = true;
                            SkipIteratorBtn.Visibility = Visibility.Visible;

                            if (Properties.Settings.Default.WalkerNumber > 0)
                            {
                                PreviousIteratorBtn.Style = this.FindResource("StyledIteratorButton") as Style;
                                PreviousIteratorBtn.IsEnabled = true;
                                PreviousIteratorBtn.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                PreviousIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                                PreviousIteratorBtn.IsEnabled = false;
                                PreviousIteratorBtn.Visibility = Visibility.Visible;
                            }

                            NextIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                            NextIteratorBtn.IsEnabled = false;
                            NextIteratorBtn.Visibility = Visibility.Visible;

                            FinishBtn.Style = this.FindResource("StyledDisabledButton") as Style;
                            FinishBtn.IsEnabled = false;
                            FinishBtn.Visibility = Visibility.Hidden;

                            address_checkbox.IsChecked = false;
                            address_checkbox.IsEnabled = false;
                            town_checkbox.IsChecked = false;
                            town_checkbox.IsEnabled = false;
                            country_checkbox.IsChecked = false;
                            country_checkbox.IsEnabled = false;
                            microlocation_checkbox.IsChecked = false;
                            microlocation_checkbox.IsEnabled = false;
                        }
                    }
                    else
                    {
                        // Form incomplete: Next and Finish are both blocked, because each would
                        // save a form that checkInputs rejects.
                        if (Properties.Settings.Default.WalkerNumber + 1 < Properties.Settings.Default.ValidatedMachinesCount)
                        {
                            SkipIteratorBtn.IsEnabled = true;
                            SkipIteratorBtn.Visibility = Visibility.Visible;

                            if (Properties.Settings.Default.WalkerNumber > 0)
                            {
                                PreviousIteratorBtn.Style = this.FindResource("StyledIteratorButton") as Style;
                                PreviousIteratorBtn.IsEnabled = true;
                                PreviousIteratorBtn.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                PreviousIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                                PreviousIteratorBtn.IsEnabled = false;
                                PreviousIteratorBtn.Visibility = Visibility.Visible;
                            }

                            NextIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                            NextIteratorBtn.IsEnabled = false;
                            NextIteratorBtn.Visibility = Visibility.Visible;

                            FinishBtn.Style = this.FindResource("StyledDisabledButton") as Style;
                            FinishBtn.IsEnabled = false;
                            FinishBtn.Visibility = Visibility.Hidden;

                            // Filled fields still get usable checkboxes mid-list, so one value can
                            // be applied forward before the rest of the form is done.
                            if (address_textbox.Text.Length > 0)
                            {
                                address_checkbox.IsChecked = false;
                                address_checkbox.IsEnabled = true;
                            }

                            if (town_textbox.Text.Length > 0)
                            {
                                town_checkbox.IsChecked = false;
                                town_checkbox.IsEnabled = true;
                            }

                            if (country_combobox.SelectedIndex != -1)
                            {
                                country_checkbox.IsChecked = false;
                                country_checkbox.IsEnabled = true;
                            }

                            if (microlocation_textbox.Text.Length > 0)
                            {
                                microlocation_checkbox.IsChecked = false;
                                microlocation_checkbox.IsEnabled = true;
                            }
                        }
                        else
                        {
                            // Incomplete form on the last entry: only Skip and Previous can be
                            // used.
                            SkipIteratorBtn.IsEnabled = true;
                            SkipIteratorBtn.Visibility = Visibility.Visible;

                            if (Properties.Settings.Default.WalkerNumber > 0)
                            {
                                PreviousIteratorBtn.Style = this.FindResource("StyledIteratorButton") as Style;
                                PreviousIteratorBtn.IsEnabled = true;
                                PreviousIteratorBtn.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                PreviousIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                                PreviousIteratorBtn.IsEnabled = false;
                                PreviousIteratorBtn.Visibility = Visibility.Visible;
                            }

                            NextIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                            NextIteratorBtn.IsEnabled = false;
                            NextIteratorBtn.Visibility = Visibility.Visible;

                            FinishBtn.Style = this.FindResource("StyledDisabledButton") as Style;
                            FinishBtn.IsEnabled = false;
                            FinishBtn.Visibility = Visibility.Hidden;

                            address_checkbox.IsChecked = false;
                            address_checkbox.IsEnabled = false;
                            town_checkbox.IsChecked = false;
                            town_checkbox.IsEnabled = false;
                            country_checkbox.IsChecked = false;
                            country_checkbox.IsEnabled = false;
                            microlocation_checkbox.IsChecked = false;
                            microlocation_checkbox.IsEnabled = false;
                        }
                    }
                }
            }
            else
            {
                // Single machine: while the form is incomplete, Skip, Previous and Next are hidden
                // and disabled, and Finish stays visible but disabled. Once the form is complete,
                // only Finish is changed, to enabled.
                if (!checkInputs())
                {
                    SkipIteratorBtn.IsEnabled = false;
                    SkipIteratorBtn.Visibility = Visibility.Hidden;

                    PreviousIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                    PreviousIteratorBtn.IsEnabled = false;
                    PreviousIteratorBtn.Visibility = Visibility.Hidden;

                    NextIteratorBtn.Style = this.FindResource("StyledDisabledIteratorButton") as Style;
                    NextIteratorBtn.IsEnabled = false;
                    NextIteratorBtn.Visibility = Visibility.Hidden;

                    FinishBtn.Style = this.FindResource("StyledDisabledButton") as Style;
                    FinishBtn.IsEnabled = false;
                    FinishBtn.Visibility = Visibility.Visible;
                }
                else
                {
                    // The other three buttons are not touched here, so they keep whatever state
                    // they had before.
                    FinishBtn.Style = this.FindResource("StyledButton") as Style;
                    FinishBtn.IsEnabled = true;
                    FinishBtn.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Focuses the first empty field among address, town and microlocation. The country is not
        /// part of this order, and when all three are filled, focus stays where it was.
        /// </summary>
        private void setFocusState()
        {
            if (address_textbox.Text.Length == 0)
            {
                address_textbox.Focus();
            }
            else if (town_textbox.Text.Length == 0)
            {
                town_textbox.Focus();
            }
            else if (microlocation_textbox.Text.Length == 0)
            {
                microlocation_textbox.Focus();
            }
        }

        /// <summary>
        /// Re-reads the saved list and counts the entries with any of the four place fields empty,
        /// whether or not they are marked Skipped. Returns true when fewer than two entries are
        /// incomplete. Example: five entries with only one missing a town gives 1 and true, and two
        /// incomplete entries give false. An empty list gives true.
        /// </summary>
        private bool checkLastMissing()
        {
            int notConfiguredSkippedMachinesInList = 0;

            IList<ValidatedMachine> validatedMachinesJSON = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<ValidatedMachine>>(Properties.Settings.Default.ValidatedMachines);

            for (int i = 0; i < validatedMachinesJSON.Count; i++)
            {
                // Unlike checkAllInputs, this test does not exclude entries marked Skipped.
                if (validatedMachinesJSON[i].Address == "" || validatedMachinesJSON[i].Town == "" || validatedMachinesJSON[i].Country == "" || validatedMachinesJSON[i].Microlocation == "")
                {
                    notConfiguredSkippedMachinesInList += 1;
                }
            }

            if (notConfiguredSkippedMachinesInList < 2)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs on the worker thread and only touches settings and the MachineDataTemp snapshot,
        /// never controls. It rebuilds the saved list from the action described by the snapshot.
        /// The page's workers run it one at a time, so each reads the list the one before saved.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void ManipulateMachines_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // A cancellation already requested on the worker in the shared slot ends the run
                // before anything is read or saved; the completion handler then sees Cancelled and
                // does nothing.
                if (MainWindow.ConfigClass.ManipulateMachines.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // The snapshot taken on the UI thread is the only source of form values here.
                MachineDataTemp machineData = (MachineDataTemp)e.Argument;

                // Read from the setting, not from the page's field, so a queued save builds on the
                // list the previous save wrote.
                IList<ValidatedMachine> validatedMachinesJSON = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<ValidatedMachine>>(Properties.Settings.Default.ValidatedMachines);

                // A new list is built rather than editing in place, which lets an entry be left
                // out by not adding it.
                IList<ValidatedMachine> validatedMachines = new List<ValidatedMachine>();

                for (int i = 0; i < validatedMachinesJSON.Count; i++)
                {
                    // Button saves (Skip, Previous, Next and Finish) change only the entry at
                    // _walker.
                    if (machineData._object == "button")
                    {
                        // With _skipped false, the entry at _walker is rebuilt: machine data and
                        // toner statuses are copied from the stored entry, the four place fields
                        // come from the form, and Skipped is stored as false. With _skipped true,
                        // neither branch matches, so the entry is left out and every later entry
                        // moves up one index.
                        if (i == machineData._walker && !machineData._skipped)
                        {
                            ValidatedMachine machineConfiguration = new ValidatedMachine();

                            // Every stored property is listed by hand, so a property added to
                            // ValidatedMachine is lost on save unless it is copied here and on the
                            // checkbox path too.
                            machineConfiguration.Status = validatedMachinesJSON[i].Status;
                            machineConfiguration.ClientID = validatedMachinesJSON[i].ClientID;
                            machineConfiguration.Manufacturer = validatedMachinesJSON[i].Manufacturer;
                            machineConfiguration.ModelID = validatedMachinesJSON[i].ModelID;
                            machineConfiguration.Model = validatedMachinesJSON[i].Model;
                            machineConfiguration.Color = validatedMachinesJSON[i].Color;
                            machineConfiguration.MAC_address = validatedMachinesJSON[i].MAC_address;
                            machineConfiguration.IP_address = validatedMachinesJSON[i].IP_address;
                            machineConfiguration.Address = machineData._address;
                            machineConfiguration.Town = machineData._town;
                            machineConfiguration.Country = machineData._country;
                            machineConfiguration.Microlocation = machineData._microlocation;
                            machineConfiguration.CyanStatus = validatedMachinesJSON[i].CyanStatus;
                            machineConfiguration.MagentaStatus = validatedMachinesJSON[i].MagentaStatus;
                            machineConfiguration.YellowStatus = validatedMachinesJSON[i].YellowStatus;
                            machineConfiguration.BlackStatus = validatedMachinesJSON[i].BlackStatus;
                            machineConfiguration.PrintCopyColorStatus = validatedMachinesJSON[i].PrintCopyColorStatus;
                            machineConfiguration.PrintCopyBwStatus = validatedMachinesJSON[i].PrintCopyBwStatus;
                            machineConfiguration.ScanStatus = validatedMachinesJSON[i].ScanStatus;
                            machineConfiguration.Community = validatedMachinesJSON[i].Community;
                            machineConfiguration.Port = validatedMachinesJSON[i].Port;
                            machineConfiguration.Skipped = machineData._skipped;

                            validatedMachines.Add(machineConfiguration);
                        }
                        else if (i != machineData._walker)
                        {
                            validatedMachines.Add(validatedMachinesJSON[i]);
                        }
                    }
                    else
                    {
                        // Checkbox saves: entries before _walker are kept as stored. When _skipped
                        // is false, every entry from _walker to the end is rebuilt, and only the
                        // field named by _objectName changes.
                        if (i >= machineData._walker && !machineData._skipped)
                        {
                            ValidatedMachine machineConfiguration = new ValidatedMachine();

                            machineConfiguration.Status = validatedMachinesJSON[i].Status;
                            machineConfiguration.ClientID = validatedMachinesJSON[i].ClientID;
                            machineConfiguration.Manufacturer = validatedMachinesJSON[i].Manufacturer;
                            machineConfiguration.ModelID = validatedMachinesJSON[i].ModelID;
                            machineConfiguration.Model = validatedMachinesJSON[i].Model;
                            machineConfiguration.Color = validatedMachinesJSON[i].Color;
                            machineConfiguration.MAC_address = validatedMachinesJSON[i].MAC_address;
                            machineConfiguration.IP_address = validatedMachinesJSON[i].IP_address;

                            // Ticked: the named field takes the form's value in this and every
                            // later entry, and the other three keep their stored values, so
                            // unsaved edits to them are not written by this save. Example: ticking
                            // town_checkbox at walker 2 of 5 writes the form's town into entries
                            // 2, 3 and 4.
                            if (machineData._checkboxChecked)
                            {
                                if (machineData._objectName == "address_checkbox")
                                {
                                    machineConfiguration.Address = machineData._address;
                                }
                                else
                                {
                                    machineConfiguration.Address = validatedMachinesJSON[i].Address;
                                }

                                if (machineData._objectName == "town_checkbox")
                                {
                                    machineConfiguration.Town = machineData._town;
                                }
                                else
                                {
                                    machineConfiguration.Town = validatedMachinesJSON[i].Town;
                                }

                                if (machineData._objectName == "country_checkbox")
                                {
                                    machineConfiguration.Country = machineData._country;
                                }
                                else
                                {
                                    machineConfiguration.Country = validatedMachinesJSON[i].Country;
                                }

                                if (machineData._objectName == "microlocation_checkbox")
                                {
                                    machineConfiguration.Microlocation = machineData._microlocation;
                                }
                                else
                                {
                                    machineConfiguration.Microlocation = validatedMachinesJSON[i].Microlocation;
                                }
                            }
                            else
                            {
                                // Unticked: the named field is cleared to an empty string in this
                                // and every later entry, which marks them incomplete for
                                // checkAllInputs again.
                                if (machineData._objectName == "address_checkbox")
                                {
                                    machineConfiguration.Address = "";
                                }
                                else
                                {
                                    machineConfiguration.Address = validatedMachinesJSON[i].Address;
                                }

                                if (machineData._objectName == "town_checkbox")
                                {
                                    machineConfiguration.Town = "";
                                }
                                else
                                {
                                    machineConfiguration.Town = validatedMachinesJSON[i].Town;
                                }

                                if (machineData._objectName == "country_checkbox")
                                {
                                    machineConfiguration.Country = "";
                                }
                                else
                                {
                                    machineConfiguration.Country = validatedMachinesJSON[i].Country;
                                }

                                if (machineData._objectName == "microlocation_checkbox")
                                {
                                    machineConfiguration.Microlocation = "";
                                }
                                else
                                {
                                    machineConfiguration.Microlocation = validatedMachinesJSON[i].Microlocation;
                                }
                            }

                            // Toner, service and connection values come from the stored entry
                            // unchanged, since the form never edits them.
                            machineConfiguration.CyanStatus = validatedMachinesJSON[i].CyanStatus;
                            machineConfiguration.MagentaStatus = validatedMachinesJSON[i].MagentaStatus;
                            machineConfiguration.YellowStatus = validatedMachinesJSON[i].YellowStatus;
                            machineConfiguration.BlackStatus = validatedMachinesJSON[i].BlackStatus;
                            machineConfiguration.PrintCopyColorStatus = validatedMachinesJSON[i].PrintCopyColorStatus;
                            machineConfiguration.PrintCopyBwStatus = validatedMachinesJSON[i].PrintCopyBwStatus;
                            machineConfiguration.ScanStatus = validatedMachinesJSON[i].ScanStatus;
                            machineConfiguration.Community = validatedMachinesJSON[i].Community;
                            machineConfiguration.Port = validatedMachinesJSON[i].Port;
                            // Always false here, because this branch runs only when _skipped is
                            // false.
                            machineConfiguration.Skipped = machineData._skipped;

                            validatedMachines.Add(machineConfiguration);
                        }
                        else if (i < machineData._walker)
                        {
                            // Entries before the current index are never touched by a checkbox
                            // save.
                            validatedMachines.Add(validatedMachinesJSON[i]);
                        }
                    }
                }

                // Saving the count together with the list keeps ValidatedMachinesCount equal to
                // the list length, which the position checks compare with WalkerNumber.
                Properties.Settings.Default.ValidatedMachines = JsonConvert.SerializeObject(validatedMachines);
                Properties.Settings.Default.ValidatedMachinesCount = validatedMachines.Count;

                // After Skip drops the last entry, WalkerNumber would point past the end, so it is
                // moved back by one. Example: with four entries, skipping walker 3 leaves three; 3
                // < 4, so walker becomes 2. A Next or Previous save keeps the count, so the walker
                // it already changed is left alone.
                if (validatedMachines.Count < Properties.Settings.Default.WalkerNumber + 1)
                {
                    Properties.Settings.Default.WalkerNumber--;
                }
            }
            catch
            {
                // Any exception is swallowed, and the completion handler still runs as a normal,
                // uncancelled completion.
                ;
            }
        }

        private void ManipulateMachines_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread once the save is done, so it may touch controls. A cancelled
            // run does nothing.
            if (!e.Cancelled)
            {
                // When not finishing, a button save reloads the page and a checkbox save keeps it.
                if (!finished)
                {
                    if (!Properties.Settings.Default.CheckboxClicked)
                    {
                        // The hosting Frame is found the same way BackBtn_Click finds it; without
                        // one, no reload happens.
                        Frame parent_frame = null;
                        DependencyObject obj = VisualTreeHelper.GetParent(this);

                        while (obj != null && parent_frame == null)
                        {
                            parent_frame = obj as Frame;

                            obj = VisualTreeHelper.GetParent(obj);
                        }

                        if (parent_frame != null)
                        {
                            // Set before Refresh so it is already true while the reloaded page's
                            // constructor selects the country; Page_Loaded clears it.
                            Properties.Settings.Default.LoadingPage = true;

                            // Reloads the frame's current content, so the page is built again from
                            // the saved list at the current WalkerNumber.
                            parent_frame.NavigationService.Refresh();
                        }
                    }
                    else
                    {
                        // Checkbox save: the flag is cleared for the next click, and because the
                        // page is not reloaded, only the Finish button is set again from the
                        // rewritten list.
                        Properties.Settings.Default.CheckboxClicked = false;

                        // Finish is shown only when every non-skipped saved entry is complete
                        // after the rewrite.
                        if (!checkAllInputs())
                        {
                            FinishBtn.Style = this.FindResource("StyledDisabledButton") as Style;
                            FinishBtn.IsEnabled = false;
                            FinishBtn.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            FinishBtn.Style = this.FindResource("StyledButton") as Style;
                            FinishBtn.IsEnabled = true;
                            FinishBtn.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    try
                    {
                        // Both settings are written before navigating, so they are already in
                        // place when the main page is created; any error in this path is
                        // swallowed.
                        Properties.Settings.Default.Finished = true;
                        Properties.Settings.Default.LoadingVisibility = "Visible";

                        Frame parent_frame = null;
                        DependencyObject obj = VisualTreeHelper.GetParent(this);

                        while (obj != null && parent_frame == null)
                        {
                            parent_frame = obj as Frame;

                            obj = VisualTreeHelper.GetParent(obj);
                        }

                        if (parent_frame != null)
                        {
                            // Navigates away only after the save has finished, so the main page
                            // sees the final list.
                            parent_frame.Source = new Uri("Page_Main.xaml", UriKind.Relative);
                        }
                    }
                    catch
                    {
                        ;
                    }
                }
            }
        }
    }
}
