/*
 * Shows the current user's projects in a grid and a doughnut chart of three counts, and hands the
 * grid's selected project to callers. Data is loaded by RefreshData on the first Loaded event and
 * again whenever Global raises its projects refresh event. Both paths reread the full project list
 * and filter it by the signed-in user's id. The chart has no legend and unnamed slices, so the
 * three counts are told apart only by slice order and connector labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SYVORA;
using TelvoNex;
using TelvoNex.Helpers.Base;
using Telerik.Windows.Controls;
using TelvoNex.HelpProvider;

namespace BrireVia.MainViewControls
{
    /// <summary>
    /// Interaction logic for ProjectsViewControl.xaml
    /// </summary>
    public partial class ProjectsViewControl : NsUserControlBase, IViewControl
    {
        /// <summary>
        /// Guards against reloading when Loaded fires again, as it can each time the control is
        /// re-added to the visual tree.
        /// </summary>
        private bool _InitControlCalled = false;
        private string _ControlId;

        public ProjectsViewControl()
            {
            this.InitializeComponent();

            projectsChart.DefaultView.ChartLegend.Visibility = Visibility.Collapsed;
            projectsChart.DefaultView.ChartArea.SmartLabelsEnabled = true;

            // Make the data points (pie pieces) show links with the value labels.
            ((Telerik.Windows.Controls.Charting.DoughnutSeriesDefinition)(projectsChart.SeriesMappings[0].SeriesDefinition)).LabelSettings =
            new Telerik.Windows.Controls.Charting.RadialLabelSettings() { SpiderModeEnabled = true, ShowConnectors = true };

            // Subscribing in the constructor means a global refresh reloads data even before the
            // control has first loaded.
            Global.RefreshProjectsEvent += this.Global_RefreshProjectsEvent;
            this.Loaded += ProjectsViewControl_Loaded;
            TelvoNex.HelpProvider.Help.SetKeyword(this, "modprojekt");
        }

        void ProjectsViewControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_InitControlCalled) return;
            _InitControlCalled = true;
            this.RefreshData();
        }

        void Global_RefreshProjectsEvent()
        {
            this.RefreshData();
        }

        #region RefreshData

        private void RefreshData()
            {
            int userId = BrireVia.Global.UserProfile.user_id;
            // One timestamp is taken so all three chart queries classify projects against the same
            // moment.
            DateTime nowDate = DateTime.Now;

            // The grid lists the user's projects; Edit and Copy act on its selection.
            this.projectsGrid.ItemsSource = NsProgram.GetProjectsList().Where(item => item.responsible_user == userId).ToList();

            // On schedule: started before now, not finished, with a planned finish of today or
            // later. The check compares calendar days, so a planned finish of today still counts
            // here rather than as overdue.
            var t = from item in NsProgram.GetProjectsList()
                    where item.responsible_user == userId
                       && ((item.start_date < nowDate && !item.finish_date.HasValue) && item.plan_finish_date.HasValue && (item.plan_finish_date.Value.Date >= nowDate.Date))
                    select item;

            // Finished: has a finish date no later than now. A project whose finish date lies in
            // the future is left out of this count.
            var t1 = from item in NsProgram.GetProjectsList()
                     where item.responsible_user == userId
                     && (item.finish_date.HasValue && item.finish_date.Value <= nowDate)
                     select item;

            // Overdue: not finished and planned to finish before today. For example, a planned
            // finish of yesterday lands here, while one of today stays in the first count.
            // Unfinished projects with no planned finish fall in none of the three counts.
            var t2 = from item in NsProgram.GetProjectsList()
                     where item.responsible_user == userId
                     && (!item.finish_date.HasValue && item.plan_finish_date.HasValue && item.plan_finish_date.Value.Date < nowDate.Date)
                     select item;

            // Slice order is on schedule, finished, overdue. The names are empty, so slices are
            // told apart only by their position in this list.
            this.projectsChart.ItemsSource = new List<object> { new { Name = string.Empty, Value = t.Count() },
                                                                 new { Name = string.Empty, Value = t1.Count() },
                                                                 new { Name = string.Empty, Value = t2.Count() } };
        }

        #endregion

        #region IControlBase Member
        
        public string ControlId {
            get { return _ControlId; }
            set { _ControlId = value; }
        }

        /// <summary>
        /// Not in use for this control
        /// </summary>
        public RadRibbonTab TabControl {
            get { return null; }
        }

        public bool NeedToSave {
            get { return false; }
        }

        public void DoSave() {
            throw new NotImplementedException();
        }

        #endregion

        #region IViewControl Member

        /// <summary>
        ///     Get project that is selected at this moment 
        /// </summary>
        /// <returns></returns>
        public SYVORA.ListProject GetSelectedProject()
            {
            Log.WriteLog(LogLevel.Debug, "BrireVia.MainViewControls.ProjectsViewControl.GetSelectedProject()", "Selected project requested");
            // Returns null when nothing is selected or the selected item is not a ListProject, so
            // callers must handle null.
            var ret = this.projectsGrid.SelectedItem as SYVORA.ListProject;
            if (null != ret) {
                Log.WriteLog(LogLevel.Debug, "BrireVia.MainViewControls.ProjectsViewControl.GetSelectedProject()", string.Format("Selected project is {0}", ret.Title));
                }
            else {
                Log.WriteLog(LogLevel.Warning, "BrireVia.MainViewControls.ProjectsViewControl.GetSelectedProject()", "There are no selected projects");
                }
            return ret;
            }

        #endregion
        }

    }
