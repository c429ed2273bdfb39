/*
 * Builds per-author progress figures from the works statistics table and shows them in a grid and
 * three charts. Only rows with type id 3 count, and only if they are not finished, have no finish
 * date and fall inside the time bar's selected range. UpdateStats runs on first load, on the
 * global refresh and statistics events, and whenever the time bar selection changes. Each run
 * replaces AuthorStatList, which the grid is bound to. Selection changes are also passed on
 * through DateIntervalSelectionChangedEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using BrireVia.Classes;
using SYVORA;
using TelvoNex;
using TelvoNex.Helpers.Base;
using Telerik.Windows.Controls;

namespace BrireVia.Controls
{
    public delegate void DateIntervalSelectionChangedHandler(DateTime from, DateTime till);

    /// <summary>
    /// Interaction logic for StatsWorksCtrl.xaml
    /// </summary>
    public partial class StatsWorksCtrl : NsUserControlBase
    {
        /// <summary>
        /// The default list in the metadata is one instance shared by every control until
        /// UpdateStats assigns a fresh list.
        /// </summary>
        public static readonly DependencyProperty AuthorStatListProperty = DependencyProperty.Register("AuthorStatList", typeof(List<AuthorStat>), typeof(StatsWorksCtrl), new PropertyMetadata(new List<AuthorStat>()));
        /// <summary>
        /// One context lives as long as the control and serves every query it runs.
        /// </summary>
        private readonly SmartDbContext _db = new SmartDbContext(false);
        /// <summary>
        /// Loaded can fire more than once, for example when the control is put back into the visual
        /// tree, so this flag keeps the first fill to a single run.
        /// </summary>
        bool _initControlCalled;
        public StatsWorksCtrl()
        {
            InitializeComponent();

            chartsCtrl.SetBarsChartLabel("Autorių progresas");
            chartsCtrl.SetPieChartsLabels("Planuojama apimtis pagal autorius", "Pasiekta apimtis pagal autorius");
            var myBinding = new Binding
            {
                Source = this,
                Path = new PropertyPath("AuthorStatList"),
                Mode = BindingMode.TwoWay
            };

            // Assigning AuthorStatList replaces the grid's rows through this binding.
            worksStatisticsGrid.SetBinding(DataControl.ItemsSourceProperty, myBinding);

            timeBar.SelectionChanged += timeBar_SelectionChanged;
            Global.RefreshAllEvent += Global_RefreshAllEvent;
            // Both events go to the same handler, so a statistics refresh also resets the time bar
            // to its full range.
            Global.RefreshStatisticsEvent += Global_RefreshAllEvent;
            Loaded += StatsWorksCtrl_Loaded;
        }

        void StatsWorksCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_initControlCalled)
                return;
            _initControlCalled = true;
            RefreshTimeBar();
            // Once RefreshTimeBar has found rows, the period and the selection are equal, so this
            // covers the whole padded range.
            UpdateStats(timeBar.PeriodStart, timeBar.PeriodEnd);
        }

        void Global_RefreshAllEvent()
        {
            RefreshTimeBar();
            // The selection was just reset to the full period, so any narrower range the user
            // picked is dropped.
            UpdateStats(timeBar.SelectionStart, timeBar.SelectionEnd);
        }

        void RefreshTimeBar()
        {
            // Uses the same filter as UpdateStats plus a non-null start date, and gives null when
            // no row matches.
            var firstStart = _db.Smart_WorksStatNew
                .Where(firstRecord => firstRecord.apimtysTipasID == 3 &&
                                     (firstRecord.finished == null || firstRecord.finished == false) &&
                                     firstRecord.finish_date == null &&
                                     firstRecord.start_date != null)
                                .OrderBy(firstRecord => firstRecord.start_date)
                .Select(firstRecord => firstRecord.start_date).FirstOrDefault();
            var lastStart = _db.Smart_WorksStatNew
                .Where(firstRecord => firstRecord.apimtysTipasID == 3 &&
                                     (firstRecord.finished == null || firstRecord.finished == false) &&
                                     firstRecord.finish_date == null &&
                                     firstRecord.start_date != null)
                                .OrderByDescending(firstRecord => firstRecord.start_date)
                .Select(firstRecord => firstRecord.start_date).FirstOrDefault();

            if (!firstStart.HasValue && lastStart.HasValue)
            {
                firstStart = lastStart;
            }
            if (!lastStart.HasValue && firstStart.HasValue)
            {
                lastStart = firstStart;
            }
            // With no rows the time bar keeps its previous values. Otherwise it spans from one
            // month before the earliest start to one month after the latest, so edge works are not
            // on the border.
            if (firstStart.HasValue && lastStart.HasValue)
            {
                timeBar.SelectionStart = firstStart.Value.AddMonths(-1);
                timeBar.SelectionEnd = lastStart.Value.AddMonths(1);
                timeBar.PeriodStart = firstStart.Value.AddMonths(-1);
                timeBar.PeriodEnd = lastStart.Value.AddMonths(1);
            }
        }

        void timeBar_SelectionChanged(object sender, RadRoutedEventArgs e)
        {
            // Outside listeners hear about the new range before the statistics are rebuilt.
            if (null != DateIntervalSelectionChangedEvent) DateIntervalSelectionChangedEvent(timeBar.SelectionStart, timeBar.SelectionEnd);
            UpdateStats(timeBar.SelectionStart, timeBar.SelectionEnd);
        }

        public event DateIntervalSelectionChangedHandler DateIntervalSelectionChangedEvent;

        /// <summary>
        /// Both bounds are inclusive on start_date, and a null bound leaves that side open.
        /// </summary>
        public void UpdateStats(DateTime? fromDate = null, DateTime? tillDate = null)
        {
            var pieChartData = new List<PieChartDataClass>();
            var pieChartData1 = new List<PieChartDataClass>();
            var barsChartData = new List<BarsChartDataClass>();

            IQueryable<Smart_WorksStatNew> query = _db.Smart_WorksStatNew.Where(t => t.apimtysTipasID == 3 && 
                                            (t.finished == null || t.finished == false) &&
                                            t.finish_date == null);
            if (fromDate.HasValue) query = query.Where(t => t.start_date >= fromDate);
            if (tillDate.HasValue) query = query.Where(t => t.start_date <= tillDate);

            // The query runs once here, and all grouping after this point is done in memory.
            var authors = query.ToList();
            // Anonymous types compare by value, so entries are distinct on both the id and the
            // name together.
            var authorsDistinct = authors.Select(author => new { author.author_id, author.Full_name }).Distinct();

            var authorStat = new List<AuthorStat>();
            foreach(var author in authorsDistinct)
            {
                var authorWorksStat = new List<AuthorWorkStat>();
                var authorWorks = authors.Where(t => t.author_id == author.author_id);
                foreach (var work in authorWorks)
                {
                    // A missing planned volume or page count is treated as 0.
                    var planVolume = !work.apimtysIki.HasValue ? 0 : work.apimtysIki.Value;

                    var volumePagesCount = !work.pages_count.HasValue ? 0 : work.pages_count.Value;

                    // Percentage is pages times 100 over plan, rounded to two decimals, and 0 when
                    // plan is 0. For example, 37 pages of 120 gives 30.83.
                    authorWorksStat.Add(new AuthorWorkStat
                    {
                        Title = work.Title,
                        PriemPavadinimas = work.PriemTitle,
                        DarboPavadinimas = work.part_title,
                        PlanVolume = planVolume,
                        CurrentVolume = volumePagesCount,
                        CompletedPercentage = planVolume == 0 ? 0 : Math.Round((decimal)volumePagesCount * 100 / planVolume, 2),
                        
                    });
                }

                // The author's totals feed both pie charts, the bar, and the grid row, so all four
                // show the same numbers.
                var sumPlanVolumes = authorWorksStat.Sum(t => t.PlanVolume);
                var sumCurrentVolumes = authorWorksStat.Sum(t => t.CurrentVolume);
                pieChartData.Add(new PieChartDataClass
                {
                    Label = author.Full_name,
                    Value = sumPlanVolumes
                });
                pieChartData1.Add(new PieChartDataClass
                {
                    Label = author.Full_name,
                    Value = sumCurrentVolumes
                });

                barsChartData.Add(new BarsChartDataClass
                {
                    Label = author.Full_name,
                    Actual = sumCurrentVolumes,
                    Target = sumPlanVolumes,
                    MaxValue = 0
                });

                // Uses the same formula on the totals, so 50 of 200 gives 25. Details keeps the
                // per-work rows for the grid.
                authorStat.Add(new AuthorStat
                {
                    AuthorId = author.author_id.Value,
                    AuthorName = author.Full_name,
                    PlanVolume = sumPlanVolumes,
                    CurrentVolume = sumCurrentVolumes,
                    CompletedPercentage = sumPlanVolumes == 0 ? 0 : Math.Round((decimal)sumCurrentVolumes * 100 / sumPlanVolumes, 2),
                    Details = authorWorksStat
                });
            }
            chartsCtrl.SetAuthorsAmountPlan(pieChartData);
            chartsCtrl.SetAuthorsAmountActual(pieChartData1);
            chartsCtrl.SetBars(barsChartData);
            // Charts are filled first, then the new list replaces the grid's source through the
            // binding.
            AuthorStatList = authorStat;
        }
        public List<AuthorStat> AuthorStatList
        {
            get
            {
                 return (List<AuthorStat>)GetValue(AuthorStatListProperty);
            }
            set
            {
                SetValue(AuthorStatListProperty, value);
            }
        }
    }
}
