/*
 * Edits a learning measure in a dialog whose grid is bound directly to the given Priemone, with
 * the volume and numbering choices supplied by the caller. The caller reads NeedToSave after the
 * window closes to decide whether to store the measure.
 */
using System.Collections.Generic;
using System.Windows;
using SYVORA;

namespace BrireVia.Forms
{
    /// <summary>
    /// Interaction logic for AddEditLearningImp.xaml: the fields of a learning measure bound to the
    /// given measure.
    /// </summary>
    public partial class AddEditLearningImp
    {
        private readonly Priemone _learningImp;
        private bool _needToSave;

        public AddEditLearningImp(Priemone learningImp, List<KL_Apimtys> volumes, List<KL_NumeravimoTipai> numberingTypes)
        {
            InitializeComponent();
            _learningImp = learningImp;
            volumesComboBox.ItemsSource = volumes;
            numberingComboBox.ItemsSource = numberingTypes;
            mainGrid.DataContext = _learningImp;
        }

        public bool NeedToSave => _needToSave;

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace title keeps the dialog open with an error, so NeedToSave is
            // never true for an untitled measure.
            if (string.IsNullOrWhiteSpace(_learningImp.Title))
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
