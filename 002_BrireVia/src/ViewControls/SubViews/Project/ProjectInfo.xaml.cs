/*
 * Shows one project's general fields in a form bound to that project through mainGrid's data
 * context, and records in IsChanged whether the user has edited anything. Text, date-picker and
 * language-selection handlers set the flag, but skip updates that come from loading data. A global
 * refresh event re-binds the grid so the form shows changes made elsewhere to the same project
 * object.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SYVORA;
using TelvoNex;
using TelvoNex.HelpProvider;
using TelvoNex.Helpers.Base;

namespace BrireVia.ViewControls.SubViews.Project
{
    /// <summary>
    ///     Interaction logic for ProjectInfo.xaml
    /// </summary>
    public partial class ProjectInfo : NsUserControlBase
    {
        private readonly SYVORA.Project _project;

        public ProjectInfo(ref SYVORA.Project project, List<KL_Languages> languages)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.SubViews.Project.ProjectInfo.ProjectInfo(...)",
                "Creating ProjectInfo");
            _project = project;
            InitializeComponent();

            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.SubViews.Project.ProjectInfo.ProjectInfo(...)",
                "Asigning data sources");
            mainGrid.DataContext = _project;
            Global.RefreshProjectBindingsEvent += Global_RefreshProjectBindingsEvent;

            Help.SetKeyword(this, "generalinfo");
        }

        private void Global_RefreshProjectBindingsEvent()
        {
            // Clearing the context first forces WPF to re-evaluate every binding; assigning the
            // same reference again would not count as a change, and nothing would refresh.
            mainGrid.DataContext = null;
            mainGrid.DataContext = _project;
        }

        private void txtBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A programmatic or binding update of Text reports UndoAction.Clear, so filling the
            // form does not mark it changed; user typing reports other undo actions.
            if (e.UndoAction != UndoAction.Clear)
                IsChanged = true;
        }

        #region "isChanged"

        public bool IsChanged
        {
            get { return (bool) GetValue(IsChangedProperty); }
            set { SetValue(IsChangedProperty, value); }
        }

        /// <summary>
        /// A dependency property, so XAML and the owning view can bind to or observe the flag; it
        /// starts as false.
        /// </summary>
        public static readonly DependencyProperty IsChangedProperty =
            DependencyProperty.Register("IsChanged", typeof (bool), typeof (ProjectInfo),
                new PropertyMetadata(false));

        #endregion

        private void RadDateTimePicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection made when the value is bound has no removed items, so only a
            // switch away from an existing value counts as an edit.
            if (e.RemovedItems.Count > 0)
                IsChanged = true;
        }

        private void langComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
                IsChanged = true;
        }
    }
}
