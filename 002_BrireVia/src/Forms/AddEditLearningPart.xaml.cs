using System.Collections.Generic;
using System.Windows;
using BrireVia.ViewControls;
using Galvetix.Base.Utils;
using SOLVALIN.Project;
using SYVORA;

namespace BrireVia.Forms
{
    /// <summary>
    /// Interaction logic for AddEditLearningPart.xaml: the fields of a measure part bound to the
    /// given part. Parts of text (1) and media (3) groups link to no topic; the others may take a
    /// topic of the project's text measures.
    /// </summary>
    public partial class AddEditLearningPart
    {
        private readonly PriemonePart _part;
        private bool _needToSave;

        public AddEditLearningPart(PriemonePart part, List<TreeMapItem> topics, int groupType, List<j_project_users> users, List<KL_Apimtys> volumes)
        {
            InitializeComponent();
            _part = part;
            authorsComboBox.ItemsSource = users;
            authorRightsComboBox.ItemsSource = ProjectHelpers.GetAuthorRightsDataSource();
            volumesComboBox.ItemsSource = volumes;
            topicsComboBox.ItemsSource = topics;
            if (groupType.In(1, 3))
            {
                topicsLabel.Visibility = Visibility.Collapsed;
                topicsComboBox.Visibility = Visibility.Collapsed;
            }
            mainGrid.DataContext = _part;
        }

        public bool NeedToSave => _needToSave;

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_part.part_title))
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
