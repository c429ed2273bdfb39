using System.Collections.Generic;
using System.Windows;
using SYVORA;

namespace BrireVia.Forms
{
    /// <summary>
    /// Interaction logic for PartStatistics.xaml: one row per redaction of a part, as
    /// GetPartStatistic returns them.
    /// </summary>
    public partial class PartStatistics
    {
        public PartStatistics(List<GetPartStatistic_Result> data)
        {
            InitializeComponent();
            statisticsGrid.ItemsSource = data;
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
