namespace BrireVia.Controls
{
    using TelvoNex.Helpers.Base;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;

    public partial class ActualTargetChart : NsUserControlBase
    {
        public ActualTargetChart()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Clearing ItemsSource first makes the list rebuild even when the same list instance is
        /// passed again after its contents changed, because a plain List raises no change
        /// notifications. All rows share one scale, the largest actual or target among them.
        /// </summary>
        public void SetData(List<BarsChartDataClass> items)
        {
            var maxValue = items.Select(t => Math.Max(t.Actual, t.Target)).DefaultIfEmpty(0).Max();
            items.ForEach(t => t.MaxValue = maxValue);
            this.chartsList.ItemsSource = null;
            this.chartsList.ItemsSource = items;
        }

        /// <summary>
        /// Sets the heading shown above the list.
        /// </summary>
        public void SetChartLabel(string text)
        {
            this.chartLabel.Content = text;
        }
    }
}
