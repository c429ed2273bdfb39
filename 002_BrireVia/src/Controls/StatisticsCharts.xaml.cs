/*
 * Sets up a panel with two doughnut charts and a bar chart, and lets a parent control fill them
 * with data and labels. The constructor first hides the doughnut legends and turns on smart,
 * spider-style labels with connectors. After that, callers push finished lists in through the
 * setter methods. The control computes nothing itself: each setter only hands its data or text to
 * the matching chart or label.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TelvoNex;

namespace BrireVia.Controls
{
    /// <summary>
    /// Interaction logic for StatisticsCharts.xaml
    /// </summary>
    public partial class StatisticsCharts
    {
        


        public StatisticsCharts()
        {
            Log.WriteLog(LogLevel.Debug, "BrireVia.Controls.StatisticsCharts.StatisticsCharts()", "");

            InitializeComponent();
            Log.WriteLog(LogLevel.Debug, "BrireVia.Controls.StatisticsCharts.StatisticsCharts()", "Setting chart visual params");
            // Any failure here is only logged, so the control is still created, keeping whatever
            // visual settings were applied before the error.
            try
            {
                //pieCharts
                authorsAmountPlan.DefaultView.ChartLegend.Visibility = System.Windows.Visibility.Hidden;
                authorsAmountActual.DefaultView.ChartLegend.Visibility = System.Windows.Visibility.Hidden;
                authorsAmountPlan.DefaultView.ChartArea.SmartLabelsEnabled = true;
                authorsAmountActual.DefaultView.ChartArea.SmartLabelsEnabled = true;
                
                // This cast needs the first series mapping of each doughnut chart to exist and to
                // hold a DoughnutSeriesDefinition. Otherwise the exception goes to the catch below
                // and the remaining settings are skipped.
                var ds1 = ((Telerik.Windows.Controls.Charting.DoughnutSeriesDefinition)((Telerik.Windows.Controls.Charting.SeriesMapping)(authorsAmountPlan.SeriesMappings[0])).SeriesDefinition);
                ds1.LabelSettings = new Telerik.Windows.Controls.Charting.RadialLabelSettings { SpiderModeEnabled = true, ShowConnectors = true };

                var ds2 = ((Telerik.Windows.Controls.Charting.DoughnutSeriesDefinition)((Telerik.Windows.Controls.Charting.SeriesMapping)(authorsAmountActual.SeriesMappings[0])).SeriesDefinition);
                ds2.LabelSettings = new Telerik.Windows.Controls.Charting.RadialLabelSettings { SpiderModeEnabled = true, ShowConnectors = true };
                Log.WriteLog(LogLevel.Debug, "BrireVia.Controls.StatisticsCharts.StatisticsCharts()", "Charts visual params set");
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.Controls.StatisticsCharts.StatisticsCharts()", "Error setting charts visual params", ex);
            }
        }

        public void SetAuthorsAmountPlan(List<PieChartDataClass> items)
        {
            Log.WriteLog(LogLevel.Debug, "BrireVia.Controls.StatisticsCharts.Set_AuthorsAmountPlan()", "Setting authors amount plan data");
            // Clearing the source first makes the series rebind even when the caller passes the
            // same list instance again, because assigning an identical reference would not refresh
            // the chart.
            aap_series.ItemsSource = null;
            aap_series.ItemsSource = items;

        }
        public void SetAuthorsAmountActual(List<PieChartDataClass> items)
        {
            Log.WriteLog(LogLevel.Debug, "BrireVia.Controls.StatisticsCharts.Set_AuthorsAmountActual()", "Setting authors actual amount data");
            // Nulled before reassignment for the same reason as the plan series: a repeated list
            // instance still redraws.
            aaa_series.ItemsSource = null;
            aaa_series.ItemsSource = items;

        }

        public void SetBars(List<BarsChartDataClass> items)
        {
            Log.WriteLog(LogLevel.Debug, "BrireVia.Controls.StatisticsCharts.Set_Bars()", "Setting bars data");
            // The list is passed unchanged; how it is drawn is up to barsChart.
            barsChart.SetData(items);
        }

        public void SetBarsChartLabel(string text)
        {
            Log.WriteLog(LogLevel.Debug, "BrireVia.Controls.StatisticsCharts.SetBarsChartLabel()", "Setting bars label");
            barsChart.SetChartLabel(text);
        }

        public void SetPieChartsLabels(string pie1Label, string pie2Label)
        {
            Log.WriteLog(LogLevel.Debug, "BrireVia.Controls.StatisticsCharts.SetPieChartsLabels()", "Setting pie charts labels");
            // The first label goes with the plan doughnut and the second with the actual one.
            // StatsProjectsCtrl passes planned volume first, then reached volume.
            pie1lbl.Content = pie1Label;
            pie2lbl.Content = pie2Label;
        }

    }
}
