/*
 * Lists the project's non-deleted measures from groups whose type_id is 1 in a combo box and
 * preselects the entry whose id matches the id passed to the constructor. Each entry is an ImpItem
 * labelled "group - measure". On each selection change, the selected item is stored in CascadeData
 * under key "02". AllowNext is then set to whether anything is selected, and PropertyChanged is
 * raised through UpdateData. The wizard flags are WPF dependency properties, while
 * IsContentChanged and IsSaveEnabled are plain properties.
 */
using TelvoNex;
using TelvoNex.Helpers.Base;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrireVia.ViewControls.PartsCreationWizardViews
{
    /// <summary>
    /// Interaction logic for PartsWizardImplementationSelection.xaml
    /// </summary>
    public partial class PartsWizardImplementationSelection : NsUserControlBase, IWizardViewControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The "02" prefix keeps these registered names apart from the "01" names of the initial
        /// step, since both register on the same owner type and WPF rejects a second registration
        /// of the same name there.
        /// </summary>
        public static readonly DependencyProperty AllowNextProperty = DependencyProperty.Register("02AllowNext", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty AllowBackProperty = DependencyProperty.Register("02AllowBack", typeof(bool), typeof(RibbonButtonsStates),
                new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty IsFirstProperty = DependencyProperty.Register("02IsFirst", typeof(bool), typeof(RibbonButtonsStates),
                new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty IsLastProperty = DependencyProperty.Register("02IsLast", typeof(bool), typeof(RibbonButtonsStates),
                new PropertyMetadata(default(bool)));

        private readonly SYVORA.Project _entityProject;
        /// <summary>
        /// Id of the measure to preselect; zero or below means no preselection.
        /// </summary>
        private readonly int _selectedImpId;

        public event PropertyChangedEventHandler PropertyChanged;


        public PartsWizardImplementationSelection(SYVORA.Project entityProject, int selectedImpId)
        {
            // CascadeData is created before RefreshData because the selection handler writes into
            // it when an item gets preselected.
            InitializeComponent();
            _entityProject = entityProject;
            _selectedImpId = selectedImpId;
            CascadeData = new Dictionary<string, object>();
            RefreshData();
            // Evaluated after RefreshData so a found preselection enables Next at once; with no
            // match it stays false.
            AllowNext = impComboBox.SelectedItem == null ? false : true;
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }

        private void RefreshData()
        {
            // WPF refuses to set ItemsSource while Items holds entries, so they are cleared first.
            impComboBox.Items.Clear();
            var impItems = new List<ImpItem>();
            ImpItem impItem;
            // Deleted groups and deleted measures inside a kept group are both skipped.
            foreach (var impGroup in _entityProject.PriemoneGroups.Where(t => !t.IsDeleted && t.type_id == 1))
            {
                foreach (var imp in impGroup.Priemones.Where(t => !t.IsDeleted))
                {
                    // For group "A" and measure "B" the combo shows "A - B", while the group and
                    // measure titles are also kept separately.
                    impItem = new ImpItem
                    {
                        Id = imp.id,
                        Title = $"{impGroup.Title} - {imp.Title}",
                        GroupId = impGroup.id,
                        GroupName = impGroup.Title,
                        ImpOnlyTitle = imp.Title,
                        Imp = imp
                    };
                    impItems.Add(impItem);
                }
            }

            impComboBox.ItemsSource = impItems;
            // An empty list or an id such as 0 ends here with nothing selected.
            if (!impItems.Any() || _selectedImpId <= 0) return;

            // FirstOrDefault yields null when no id matches, leaving the selection empty.
            impComboBox.SelectedItem =
                impComboBox.ItemsSource.OfType<ImpItem>().FirstOrDefault(p => p.Id == _selectedImpId);
        }

        public string Title => "Priemonės pasirinkimas";
        public string Description => "Mokymo priemonės pasirinkimas.";

        public bool AllowNext
        {
            get => (bool)GetValue(AllowNextProperty);
            set => SetValue(AllowNextProperty, value);
        }

        public bool AllowBack
        {
            get => (bool)GetValue(AllowBackProperty);
            set => SetValue(AllowBackProperty, value);
        }

        public bool IsFirst
        {
            get => (bool)GetValue(IsFirstProperty);
            set => SetValue(IsFirstProperty, value);
        }

        public bool IsLast
        {
            get => (bool)GetValue(IsLastProperty);
            set => SetValue(IsLastProperty, value);
        }

        private bool _isContentChanged { get; set; } = false;
        public bool IsContentChanged
        {
            get { return _isContentChanged; }
            set
            {
                _isContentChanged = value;
            }
        }

        /// <summary>
        /// True only on the last step with unsaved changes; assigned values are ignored.
        /// </summary>
        public bool IsSaveEnabled { get { return (IsLast && IsContentChanged); } set { } }

        private void impComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection (null) disables Next.
            AllowNext = impComboBox.SelectedItem == null ? false : true;
            Log.WriteLog(LogLevel.Trace, "BrireVia.ViewControls.PartsCreationWizardViews.PartsWizardImplementationSelection.impComboBox_SelectionChanged(...)",
                $"Allow next = {AllowNext}");

            // Add would throw for an existing key, so later selections overwrite the entry; either
            // way the current selection, possibly null, ends up under "02".
            if (CascadeData.ContainsKey("02"))
            {
                Log.WriteLog(LogLevel.Trace, "BrireVia.ViewControls.PartsCreationWizardViews.PartsWizardImplementationSelection.impComboBox_SelectionChanged(...)", "Renew data");
                CascadeData["02"] = impComboBox.SelectedItem;
            }
            else
            {
                Log.WriteLog(LogLevel.Trace, "BrireVia.ViewControls.PartsCreationWizardViews.PartsWizardImplementationSelection.impComboBox_SelectionChanged(...)", "Adding new");
                CascadeData.Add("02", impComboBox.SelectedItem);
            }
            UpdateData();
        }

        public Dictionary<string, object> CascadeData { get; set; }

        /// <summary>
        /// Recomputes AllowNext and raises PropertyChanged so INotifyPropertyChanged listeners see
        /// it in addition to dependency property notifications.
        /// </summary>
        public void UpdateData()
        {
            AllowNext = impComboBox.SelectedItem == null ? false : true;
            OnPropertyChanged("AllowNext");
        }
    }

    /// <summary>
    /// One combo entry: the measure's id, its combined and separate titles, its group, and the
    /// measure object itself.
    /// </summary>
    public class ImpItem
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int GroupId { get; set; }
        public string GroupName { get; set; }
        public string ImpOnlyTitle { get; set; }
        /// <summary>
        /// The chosen measure itself; unsaved groups and measures all have id 0.
        /// </summary>
        public SYVORA.Priemone Imp { get; set; }
    }
}
