/*
 * Wizard step that loads the outline held in CascadeData under "03" into a tree for review. Its
 * navigation flags are dependency properties, so bindings follow them; IsSaveEnabled is derived
 * from IsLast and IsContentChanged. The wizard sets CascadeData and the flags, then calls
 * UpdateData, which reloads the tree and announces IsSaveEnabled.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using SYVORA;
using TelvoNex.Helpers.Base;

namespace BrireVia.ViewControls.PartsCreationWizardViews
{
    /// <summary>
    /// Interaction logic for PartsWizardFinalization.xaml: shows the outline from CascadeData["03"]
    /// before the wizard creates the parts.
    /// </summary>
    public partial class PartsWizardFinalization : NsUserControlBase, IWizardViewControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Prefixed with "04" for the same reason as the other steps: all steps register these
        /// names on one owner type.
        /// </summary>
        public static readonly DependencyProperty AllowNextProperty = DependencyProperty.Register("04AllowNext", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty AllowBackProperty = DependencyProperty.Register("04AllowBack", typeof(bool), typeof(RibbonButtonsStates),
                new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty IsFirstProperty = DependencyProperty.Register("04IsFirst", typeof(bool), typeof(RibbonButtonsStates),
                new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty IsLastProperty = DependencyProperty.Register("04IsLast", typeof(bool), typeof(RibbonButtonsStates),
                new PropertyMetadata(default(bool)));

        public event PropertyChangedEventHandler PropertyChanged;

        public PartsWizardFinalization(Project entityProject)
        {
            InitializeComponent();
        }

        public string Title => "Užbaigimas";
        public string Description => "Kuriamų temų ir jų autorių peržiūra.";

        /// <summary>
        /// Because these flags are backed by the registered properties, a value set here reaches
        /// bindings at once.
        /// </summary>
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

        /// <summary>
        /// This is a plain property with no change notification; a new value reaches the view only
        /// when UpdateData raises IsSaveEnabled.
        /// </summary>
        public bool IsContentChanged { get; set; }

        /// <summary>
        /// Creating is offered on this last step once the outline holds something new.
        /// </summary>
        public bool IsSaveEnabled { get { return (IsLast && IsContentChanged); } set { } }

        /// <summary>
        /// CascadeData must be set before UpdateData is called, because UpdateData reads it without
        /// a null check.
        /// </summary>
        public Dictionary<string, object> CascadeData { get; set; }

        public void UpdateData()
        {
            // A missing key, or a value that is not a sequence of PartTreeItem, leaves the tree
            // empty rather than failing.
            outlineTree.ItemsSource = CascadeData.ContainsKey("03") ? CascadeData["03"] as IEnumerable<PartTreeItem> : null;
            // IsSaveEnabled has no notification of its own, so this call is how a changed IsLast
            // or IsContentChanged reaches the bindings.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSaveEnabled"));
        }
    }
}
