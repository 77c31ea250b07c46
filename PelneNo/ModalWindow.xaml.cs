using System.Windows;

namespace PelneNo
{
    /// <summary>
    /// Asks before removing the machine in MachineID, or with ActionAll every recent machine.
    /// </summary>
    public partial class ModalWindow : Window
    {
        public ModalWindow()
        {
            InitializeComponent();
            question_text.Text = Properties.Settings.Default.ActionAll ? "Remove all recent machines?" : "Remove this machine?";
        }

        private void YesBtn_Click(object sender, RoutedEventArgs e)
        {
            YesBtn.IsEnabled = false;
            NoBtn.IsEnabled = false;
            MainWindow.ConfigClass.RemoveMachine = ServerProcess.StartWorker((s, args) => ServerProcess.RemoveMachine(), (s, args) =>
            {
                // The recent machines page behind the dialog is loaded again to show what remains.
                (Owner as MainWindow)?.frame_main.Refresh();
                Close();
            });
        }

        private void NoBtn_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.ActionAll = false;
            Close();
        }
    }
}
