/*
 * Provides the opening wizard step, which has no input of its own and does not keep the project it
 * receives. Its only work is in UpdateData, which stores the string "Begin" under key "01" in
 * CascadeData. AllowNext, AllowBack, IsFirst and IsLast are dependency properties;
 * IsContentChanged is a plain flag.
 */
using TelvoNex;
using TelvoNex.Helpers.Base;
using System.Collections.Generic;
using System.Windows;


namespace BrireVia.ViewControls.PartsCreationWizardViews
{
    /// <summary>
    /// Interaction logic for PartsWizardInitial.xaml
    /// </summary>
    public partial class PartsWizardInitial : NsUserControlBase, IWizardViewControl
    {
        /// <summary>
        /// The "01" prefix keeps these registered names apart from the "02" names of the
        /// measure-selection step on the same owner type.
        /// </summary>
        public static readonly DependencyProperty AllowNextProperty = DependencyProperty.Register("01AllowNext", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty AllowBackProperty = DependencyProperty.Register("01AllowBack", typeof(bool), typeof(RibbonButtonsStates),
                new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty IsFirstProperty = DependencyProperty.Register("01IsFirst", typeof(bool), typeof(RibbonButtonsStates),
                new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty IsLastProperty = DependencyProperty.Register("01IsLast", typeof(bool), typeof(RibbonButtonsStates),
                new PropertyMetadata(default(bool)));



        /// <summary>
        /// The project argument is unused, and CascadeData is not created here, so it must be
        /// assigned before UpdateData is called.
        /// </summary>
        public PartsWizardInitial(SYVORA.Project entityProject)
        {
            InitializeComponent();
        }

        public string Title => "Pradžia";
        public string Description => "Bendra informacija";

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
        /// True only when this step is last and content changed; assigned values are ignored.
        /// </summary>
        public bool IsSaveEnabled { get { return (IsLast && IsContentChanged); } set { } }

        public Dictionary<string, object> CascadeData { get; set; }

        public void UpdateData()
        {
            // Checking first lets repeated calls overwrite the entry instead of Add throwing on a
            // duplicate key.
            if (CascadeData.ContainsKey("01"))
            {
                Log.WriteLog(LogLevel.Trace, "BrireVia.ViewControls.PartsCreationWizardViews.PartsWizardInitial.UpdateData()", "Renew update");
                CascadeData["01"] = "Begin";
            }
            else
            {
                Log.WriteLog(LogLevel.Trace, "BrireVia.ViewControls.PartsCreationWizardViews.PartsWizardInitial.UpdateData()", "Add new data");
                CascadeData.Add("01", "Begin");
            }
        }
    }
}
