/*
 * Computes per-project planned and reached page volumes from the database and shows them in a grid
 * and in the shared chart panel. UpdateStats reads the matching project-part rows, groups them
 * first by project and then by implementation, and looks up each implementation's page sum. It
 * builds chart lists and ProjectStat rows from these totals. The grid's ItemsSource is bound to
 * ProjectStatList, so assigning a new list there refreshes the grid. UpdateStats runs on the first
 * Loaded event and again each time Global.RefreshStatisticsEvent is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;

using BrireVia.Classes;
using SYVORA;
using TelvoNex;
using TelvoNex.Helpers.Base;


namespace BrireVia.Controls
{
    /// <summary>
    /// Interaction logic for StatsProjectsCtrl.xaml
    /// </summary>
    public partial class StatsProjectsCtrl
    {
        /// <summary>
        /// A single context lives for the life of the control and is reused by every UpdateStats
        /// call.
        /// </summary>
        private readonly SYVORA.SmartDbContext _db = new SYVORA.SmartDbContext(false);

        //stats lists etc
        #region data

        public static readonly DependencyProperty ProjectStatListProperty = DependencyProperty.Register("ProjectStatList", typeof(List<ProjectStat>), typeof(StatsProjectsCtrl), new PropertyMetadata(new List<ProjectStat>()));

        /// <summary>
        /// The grid is bound two-way to this property, and UpdateStats replaces it wholesale, so
        /// the grid always shows the latest computation.
        /// </summary>
        public List<ProjectStat> ProjectStatList
        {
            get => (List<ProjectStat>) GetValue(ProjectStatListProperty);
            set => SetValue(ProjectStatListProperty, value);
        }

        #endregion
        /// <summary>
        /// This flag is set on the first Loaded event, so later Loaded events do not query the
        /// database again.
        /// </summary>
        private bool _initControlCalled;

        public StatsProjectsCtrl()
        {
            Log.WriteLog(LogLevel.Debug, "BrireVia.Controls.StatsProjectsCtrl.StatsProjectsCtrl()", "Creating stats control");
            InitializeComponent();


            //setup charts params (headers) //
            try
            {
                Log.WriteLog(LogLevel.Debug, "BrireVia.Controls.StatsProjectsCtrl.StatsProjectsCtrl()", "Setting labels");
                chartsCtrl.SetBarsChartLabel("Projektų progresas");
                chartsCtrl.SetPieChartsLabels("Planuojama projektų apimtis", "Pasiekta projektų apimtis");
                Log.WriteLog(LogLevel.Debug, "BrireVia.Controls.StatsProjectsCtrl.StatsProjectsCtrl()", "Setting source binding");
                var sourceBinding = new Binding
                {
                    Source = this,
                    Path = new PropertyPath("ProjectStatList"),
                    Mode = BindingMode.TwoWay,
                };

                // The binding's source is this control, so the grid follows every new list
                // assigned to ProjectStatList.
                projectsStatisticsGrid.SetBinding(RadGridView.ItemsSourceProperty, sourceBinding);
                Loaded += StatsProjectsCtrl_Loaded;
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.Controls.StatsProjectsCtrl.StatsProjectsCtrl()", "Error initializing charts params", ex);
            }


            Log.WriteLog(LogLevel.Debug, "BrireVia.Controls.StatsProjectsCtrl.StatsProjectsCtrl()", "Updating states");
            // The subscription sits outside the try block, so refreshes still work even if the
            // chart and grid setup above failed.
            Global.RefreshStatisticsEvent += Global_RefreshStatisticsEvent;
        }

        
        private void StatsProjectsCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree, and this guard
            // limits that path to a single load.
            if (_initControlCalled) return;
            _initControlCalled = true;
            UpdateStats();
        }


        
        private void Global_RefreshStatisticsEvent()
        {
            // A refresh recomputes without a date range, covering all matching parts.
            UpdateStats();
        }

        /// <summary>
        /// Project progress: the planned volume is the sum of the upper page bounds of the project's
        /// parts (volume type 3, not deleted), the reached volume the page sums of its
        /// implementations. A date range keeps the parts that started within it.
        /// </summary>
        public void UpdateStats(DateTime? fromDate = null, DateTime? tillDate = null)
        {
            var pieChartData = new List<PieChartDataClass>();
            var pieChartData1 = new List<PieChartDataClass>();
            var barsChartData = new List<BarsChartDataClass>();

            // The filter keeps volume type 3 only, and a null IsDeleted counts as not deleted.
            IQueryable<Smart_ProjectsStatNew> query = _db.Smart_ProjectsStatNew.Where(t => t.ApimtysTipasID == 3 &&
                                                          (t.IsDeleted == null || t.IsDeleted == false));
            // Each bound is optional, so giving only fromDate leaves the range open at its end,
            // and the reverse.
            if (fromDate.HasValue || tillDate.HasValue)
            {
                IQueryable<PriemonePart> parts = _db.PriemoneParts;
                if (fromDate.HasValue) parts = parts.Where(p => p.start_date >= fromDate);
                if (tillDate.HasValue) parts = parts.Where(p => p.start_date <= tillDate);
                // Casting to int? makes the IDs match the nullable PremonePartsID, so Contains
                // composes into the same query as a subquery.
                var partIds = parts.Select(p => (int?)p.ID);
                query = query.Where(t => partIds.Contains(t.PremonePartsID));
            }

            var rows = query.ToList();
            // Every page-sum row is loaded without the date filter, so the reached volume is the
            // implementation's whole total.
            var pagesByImp = _db.PagesSumsByImps.ToList();

            var projectStat = new List<ProjectStat>();
            // Rows are grouped by ID together with title, so one ProjectID that appears with two
            // titles gives two entries.
            foreach (var project in rows.GroupBy(t => new { t.ProjectID, t.Title }))
            {
                var details = new List<ProjectPartStat>();
                // Rows without a PriemoneID are left out of the details. A project made only of
                // such rows still shows up, with zero totals.
                foreach (var imp in project.Where(t => t.PriemoneID.HasValue).GroupBy(t => new { t.PriemoneID, t.PremoneTitle }))
                {
                    var planVolume = imp.Sum(t => t.apimtysIki ?? 0);
                    // Only the first page-sum row for an implementation is used. A missing row or
                    // a null SumValue counts as 0.
                    var pages = pagesByImp.FirstOrDefault(p => p.PriemoneID == imp.Key.PriemoneID);
                    var currentVolume = pages != null && pages.SumValue.HasValue ? pages.SumValue.Value : 0;
                    details.Add(new ProjectPartStat
                    {
                        PartId = imp.Key.PriemoneID.Value,
                        Title = imp.Key.PremoneTitle,
                        PlanVolume = planVolume,
                        CurrentVolume = currentVolume,
                        CompletedPercentage = planVolume == 0 ? 0 : Math.Round((decimal)currentVolume * 100 / planVolume, 2)
                    });
                }

                // Project totals are the sums of the implementation details, so they use the same
                // rounding-free volumes.
                var sumPlanVolumes = details.Sum(t => t.PlanVolume);
                var sumCurrentVolumes = details.Sum(t => t.CurrentVolume);
                pieChartData.Add(new PieChartDataClass { Label = project.Key.Title, Value = sumPlanVolumes });
                pieChartData1.Add(new PieChartDataClass { Label = project.Key.Title, Value = sumCurrentVolumes });
                barsChartData.Add(new BarsChartDataClass
                {
                    Label = project.Key.Title,
                    Actual = sumCurrentVolumes,
                    Target = sumPlanVolumes,
                    MaxValue = 0
                });
                projectStat.Add(new ProjectStat
                {
                    ProjectId = project.Key.ProjectID,
                    Title = project.Key.Title,
                    PlanVolume = sumPlanVolumes,
                    CurrentVolume = sumCurrentVolumes,
                    CompletedPercentage = sumPlanVolumes == 0 ? 0 : Math.Round((decimal)sumCurrentVolumes * 100 / sumPlanVolumes, 2),
                    Details = details
                });
            }
            chartsCtrl.SetAuthorsAmountPlan(pieChartData);
            chartsCtrl.SetAuthorsAmountActual(pieChartData1);
            chartsCtrl.SetBars(barsChartData);
            // This is assigned last, after all the charts are filled, and as a new list, so the
            // bound grid picks up the change.
            ProjectStatList = projectStat;
        }
    }
}
