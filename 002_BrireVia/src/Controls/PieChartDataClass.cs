namespace BrireVia.Controls
{
    /// <summary>
    /// One slice of a doughnut chart: its label and value.
    /// </summary>
    public class PieChartDataClass
    {
        public string Label { get; set; }
        public int Value { get; set; }
    }
}
