/*
 * Defines a WPF user control for a pair of bars, one for an actual value and one for a target,
 * each with its own background, foreground and value brush, plus a shared maximum and a label. All
 * state lives in dependency properties, so it can be bound or styled. The class has no logic
 * beyond registering them and exposing typed wrappers that forward to GetValue and SetValue.
 */
namespace BrireVia.Controls
{
    using TelvoNex.Helpers.Base;
    using System.Windows;
    using System.Windows.Media;

    public partial class ActualTargetBars : NsUserControlBase
    {
        /// <summary>
        /// The property system stores a separate value for each control instance. The default of 0
        /// leaves the actual value empty, while the target and maximum below both start at 100.
        /// </summary>
        public static readonly DependencyProperty ActualBarValueProperty
            = DependencyProperty.Register(
                "ActualBarValue",
                typeof(double),
                typeof(ActualTargetBars),
                new PropertyMetadata(0.0));

        /// <summary>
        /// Defaults to 100, the same as the target, so with nothing set the target equals the
        /// maximum.
        /// </summary>
        public static readonly DependencyProperty MaxBarsValueProperty
            = DependencyProperty.Register(
                "MaxBarsValue",
                typeof(double),
                typeof(ActualTargetBars),
                new PropertyMetadata(100.0));

        public static readonly DependencyProperty TargetBarValueProperty
            = DependencyProperty.Register(
                "TargetBarValue",
                typeof(double),
                typeof(ActualTargetBars),
                new PropertyMetadata(100.0));

        /// <summary>
        /// Defaults to an empty string rather than null, though null may still be assigned because
        /// string is a reference type.
        /// </summary>
        public static readonly DependencyProperty LabelTextProperty
            = DependencyProperty.Register(
                "LabelText",
                typeof(string),
                typeof(ActualTargetBars),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Each brush default is a single object, created once at registration and used as the
        /// default by every instance of the control. Setting the property replaces it only for that
        /// instance.
        /// </summary>
        public static readonly DependencyProperty ActualBarBackgroundProperty
            = DependencyProperty.Register(
                "ActualBarBackground",
                typeof(Brush),
                typeof(ActualTargetBars),
                new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        public static readonly DependencyProperty ActualBarForegroundProperty
            = DependencyProperty.Register(
                "ActualBarForeground",
                typeof(Brush),
                typeof(ActualTargetBars),
                new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        /// <summary>
        /// By default only the value brushes differ between the two bars: red here and green for
        /// the target, while both backgrounds are transparent and both foregrounds black.
        /// </summary>
        public static readonly DependencyProperty ActualBarValueBrushProperty
            = DependencyProperty.Register(
                "ActualBarValueBrush",
                typeof(Brush),
                typeof(ActualTargetBars),
                new PropertyMetadata(new SolidColorBrush(Colors.Red)));

        public static readonly DependencyProperty TargetBarBackgroundProperty
            = DependencyProperty.Register(
                "TargetBarBackground",
                typeof(Brush),
                typeof(ActualTargetBars),
                new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        public static readonly DependencyProperty TargetBarForegroundProperty
            = DependencyProperty.Register(
                "TargetBarForeground",
                typeof(Brush),
                typeof(ActualTargetBars),
                new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        public static readonly DependencyProperty TargetBarValueBrushProperty
            = DependencyProperty.Register(
                "TargetBarValueBrush",
                typeof(Brush),
                typeof(ActualTargetBars),
                new PropertyMetadata(new SolidColorBrush(Colors.Green)));

        /// <summary>
        /// InitializeComponent builds the element tree from the control's paired markup, and named
        /// elements are null until it returns.
        /// </summary>
        public ActualTargetBars()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// These wrappers only forward to the property system. Bindings, styles and animations set
        /// the value through SetValue directly and skip these accessors, so logic added here would
        /// not run for them.
        /// </summary>
        public double ActualBarValue
        {
            get
            {
                return (double)this.GetValue(ActualBarValueProperty);
            }

            // A whole number passed here converts implicitly, for example 5 becomes 5.0. Calling
            // SetValue with a boxed int 5 instead throws, because the registered type is double.
            set
            {
                this.SetValue(ActualBarValueProperty, value);
            }
        }

        public double MaxBarsValue
        {
            get
            {
                return (double)this.GetValue(MaxBarsValueProperty);
            }

            set
            {
                this.SetValue(MaxBarsValueProperty, value);
            }
        }

        public double TargetBarValue
        {
            get
            {
                return (double)this.GetValue(TargetBarValueProperty);
            }

            set
            {
                this.SetValue(TargetBarValueProperty, value);
            }
        }

        public string LabelText
        {
            get
            {
                return (string)this.GetValue(LabelTextProperty);
            }

            set
            {
                this.SetValue(LabelTextProperty, value);
            }
        }

        public Brush ActualBarBackground
        {
            get
            {
                return (Brush)this.GetValue(ActualBarBackgroundProperty);
            }

            set
            {
                this.SetValue(ActualBarBackgroundProperty, value);
            }
        }

        public Brush ActualBarForeground
        {
            get
            {
                return (Brush)this.GetValue(ActualBarForegroundProperty);
            }

            set
            {
                this.SetValue(ActualBarForegroundProperty, value);
            }
        }

        /// <summary>
        /// Brush getters return whatever was set, including null, which the cast passes through.
        /// </summary>
        public Brush ActualBarValueBrush
        {
            get
            {
                return (Brush)this.GetValue(ActualBarValueBrushProperty);
            }

            set
            {
                this.SetValue(ActualBarValueBrushProperty, value);
            }
        }

        public Brush TargetBarBackground
        {
            get
            {
                return (Brush)this.GetValue(TargetBarBackgroundProperty);
            }

            set
            {
                this.SetValue(TargetBarBackgroundProperty, value);
            }
        }

        public Brush TargetBarForeground
        {
            get
            {
                return (Brush)this.GetValue(TargetBarForegroundProperty);
            }

            set
            {
                this.SetValue(TargetBarForegroundProperty, value);
            }
        }

        public Brush TargetBarValueBrush
        {
            get
            {
                return (Brush)this.GetValue(TargetBarValueBrushProperty);
            }

            set
            {
                this.SetValue(TargetBarValueBrushProperty, value);
            }
        }
    }
}
