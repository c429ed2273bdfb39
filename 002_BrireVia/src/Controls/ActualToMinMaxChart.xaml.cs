/*
 * Shows an actual integer value against a minimum and maximum as three bars, and colours the
 * actual bar by whether the value falls below the minimum. The constructor subscribes to change
 * notifications on the three value properties, so any change to MinVal, MaxVal or ActualVal reruns
 * SetChartValues, which recomputes all bars from the current values. Errors while setting the bars
 * are logged rather than thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using TelvoNex;
using TelvoNex.Helpers.Base;

namespace BrireVia.Controls
{
    /// <summary>
    /// Interaction logic for ActualToMinMaxChart.xaml
    /// </summary>
    public partial class ActualToMinMaxChart : NsUserControlBase
    {
        public ActualToMinMaxChart()
        {
            InitializeComponent();

            // The registrations carry no change callback, so these descriptor subscriptions are
            // what keep the bars in step; each one recomputes everything, so the order in which
            // callers set the three values does not matter.
            DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(MinValProperty, typeof(ActualToMinMaxChart));
            dpd.AddValueChanged(this, (s, e) => SetChartValues());

            dpd = DependencyPropertyDescriptor.FromProperty(MaxValProperty, typeof(ActualToMinMaxChart));
            dpd.AddValueChanged(this, (s, e) => SetChartValues());

            dpd = DependencyPropertyDescriptor.FromProperty(ActualValProperty, typeof(ActualToMinMaxChart));
            dpd.AddValueChanged(this, (s, e) => SetChartValues());
        }

        private void SetChartValues()
        {
            try
            {
                minBarValue.Value = MinVal;
                // The max bar holds only the span above the minimum: MinVal 20 and MaxVal 50 give
                // a min bar of 20 and a max bar of 30.
                maxBarValue.Value = MaxVal - MinVal;
                actualBarVal.Value = ActualVal;
                
                // The comparison is strict, so an actual value equal to the minimum counts as
                // green: ActualVal 20 with MinVal 20 gives green, 19 gives red.
                if (ActualVal < MinVal)
                    ActualBarColor = new SolidColorBrush(Colors.Red);
                else
                    ActualBarColor = new SolidColorBrush(Colors.Green);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.Controls.ActualToMinMaxChart.SetChartValues()", "Error setting values", ex);
            }
            
        }

        public int MaxVal
        {
            set { SetValue(MaxValProperty, value); }
            get { return (int)GetValue(MaxValProperty); }
        }

        public int MinVal
        {
            set { SetValue(MinValProperty, value); }
            get { return (int)GetValue(MinValProperty); }
        }

        public int ActualVal
        {
            set { SetValue(ActualValProperty, value); }
            get { return (int)GetValue(ActualValProperty); }
        }

        public Brush ActualBarColor
        {
            set { SetValue(ActualBarColorProperty, value); }
            get { return (Brush)GetValue(ActualBarColorProperty); }
        }

        /// <summary>
        /// All three values default to 0, so until a value is set every bar is zero and the colour
        /// keeps its default green.
        /// </summary>
        public static readonly DependencyProperty MaxValProperty = DependencyProperty.Register("MaxVal", typeof(int), typeof(ActualToMinMaxChart), new PropertyMetadata(0));

        public static readonly DependencyProperty MinValProperty = DependencyProperty.Register("MinVal", typeof(int), typeof(ActualToMinMaxChart), new PropertyMetadata(0));

        public static readonly DependencyProperty ActualValProperty = DependencyProperty.Register("ActualVal", typeof(int), typeof(ActualToMinMaxChart), new PropertyMetadata(0));

        public static readonly DependencyProperty ActualBarColorProperty = DependencyProperty.Register("ActualBarColor", typeof(Brush), typeof(ActualToMinMaxChart), new PropertyMetadata(new SolidColorBrush(Colors.Green)));
    }
}
