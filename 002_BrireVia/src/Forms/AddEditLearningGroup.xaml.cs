using System.Collections.Generic;
using System.Windows;
using SYVORA;

namespace BrireVia.Forms
{
    /// <summary>
    /// Interaction logic for AddEditLearningGroup.xaml: title, number and type of a group bound to
    /// the given group. The type decides which work its parts are (the work types MyWorks opens).
    /// </summary>
    public partial class AddEditLearningGroup
    {
        private readonly PriemoneGroup _group;
        private bool _needToSave;

        public AddEditLearningGroup(PriemoneGroup group)
        {
            InitializeComponent();
            _group = group;
            typeComboBox.ItemsSource = new Dictionary<int, string>
            {
                {1, "Tekstiniai dokumentai"},
                {2, "Prezentacijos"},
                {3, "Medija"},
                {4, "Testai"},
                {5, "Vaizdo įrašų rinkiniai"},
                {6, "Kiti failai"}
            };
            mainGrid.DataContext = _group;
        }

        public bool NeedToSave => _needToSave;

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_group.Title))
            {
                MessageBox.Show("Pavadinimas yra privalomas laukas", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            _needToSave = true;
            Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            _needToSave = false;
            Close();
        }
    }
}
