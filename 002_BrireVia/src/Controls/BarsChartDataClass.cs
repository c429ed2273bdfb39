/*
 * Holds the values for one bar of a bar chart: an actual and a target figure measured against
 * MaxValue, plus a label. Nothing checks that Actual or Target stay within MaxValue, or that
 * MaxValue is above zero.
 */
namespace BrireVia.Controls
{
    public class BarsChartDataClass
    {
        public BarsChartDataClass() { }

        private int _maxValue;
        private int _actual;
        private int _target;
        private string _label;

        public int MaxValue { get { return _maxValue; } set { _maxValue = value; } }
        public int Actual { get { return _actual; } set { _actual = value; } }
        public int Target { get { return _target; } set { _target = value; } }
        public string Label { get { return _label; } set { _label = value; } }
    }
}
