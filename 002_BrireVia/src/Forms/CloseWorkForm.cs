/*
 * A confirmation dialog shown when closing work. The user picks one of three save options and
 * either approves or cancels, and the caller reads Approved and State afterwards.
 */
using BrireVia.Classes;
using System.Windows;

namespace BrireVia.Forms
{
    /// <summary>
    /// Interaction logic for CloseWorkForm.xaml
    /// </summary>
    public partial class CloseWorkForm
    {
        private bool _approved = false;

        public CloseWorkForm()
        {
            InitializeComponent();

            // In offline mode the do-not-save choice cannot be picked.
            if (Global.IsOffline)
                notSaveRadio.IsEnabled = false;
        }
        
        public bool Approved => _approved;

        public SaveState State
        {
            get
            {
                if (notSaveRadio.IsChecked == true) return SaveState.DoNotSave;
                if (saveRadio.IsChecked == true) return SaveState.Save;
                if (leaveLocalRadio.IsChecked == true) return SaveState.LeaveLocal;
                // If no radio button is checked, the result defaults to Save.
                return SaveState.Save;
            }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            _approved = false;
            this.Close();
        }

        private void approveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Approved becomes true only here; cancelling or closing the window any other way
            // leaves it false.
            _approved = true;
            this.Close();
        }
    }
}
