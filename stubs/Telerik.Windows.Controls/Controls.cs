// Stand-in for Telerik UI for WPF (input, list, tree and layout controls): only the members this
// program uses; not the vendor's code. Each control is the WPF control it is used as, plus the
// properties and events the program's code and XAML set.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Documents.Fixed;

namespace Telerik.Windows.Controls
{
    public class Label : System.Windows.Controls.Label
    {
    }

    public class RadComboBox : ComboBox
    {
    }

    public class RadListBox : ListBox
    {
    }

    public class RadListBoxItem : ListBoxItem
    {
    }

    public class RadProgressBar : ProgressBar
    {
    }

    public class RadOutlookBar : TabControl
    {
    }

    public class RadOutlookBarItem : TabItem
    {
    }

    public class RadPdfViewer : Control
    {
        /// <summary>
        /// Stored only: the control has no template and shows no document, unlike Telerik's PDF
        /// viewer.
        /// </summary>
        public PdfDocumentSource DocumentSource { get; set; }
    }

    /// <summary>
    /// An editable combo box: SearchText is the typed or chosen text.
    /// </summary>
    public class RadAutoCompleteBox : ComboBox
    {
        public RadAutoCompleteBox()
        {
            IsEditable = true;
            AddHandler(TextBoxBase.TextChangedEvent,
                new TextChangedEventHandler((sender, e) => SearchTextChanged?.Invoke(this, EventArgs.Empty)));
        }

        public string SearchText
        {
            // Read-only here and simply the box's text, while Telerik's SearchText can also be
            // set.
            get { return Text; }
        }

        public event EventHandler SearchTextChanged;
    }

    /// <summary>
    /// A bar whose filled part (ValueBrush) shows Value between Minimum and Maximum.
    /// </summary>
    public class RadDataBar : ProgressBar
    {
        public static readonly DependencyProperty ValueBrushProperty = DependencyProperty.Register(
            "ValueBrush", typeof(Brush), typeof(RadDataBar));

        public RadDataBar()
        {
            var track = new FrameworkElementFactory(typeof(Border), "PART_Track");
            track.SetBinding(Border.BackgroundProperty, new Binding("Background") { RelativeSource = RelativeSource.TemplatedParent });
            var indicator = new FrameworkElementFactory(typeof(Border), "PART_Indicator");
            indicator.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
            indicator.SetBinding(Border.BackgroundProperty, new Binding("ValueBrush") { RelativeSource = RelativeSource.TemplatedParent });
            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(track);
            grid.AppendChild(indicator);
            Template = new ControlTemplate(typeof(RadDataBar)) { VisualTree = grid };
        }

        public Brush ValueBrush
        {
            get { return (Brush)GetValue(ValueBrushProperty); }
            set { SetValue(ValueBrushProperty, value); }
        }
    }

    /// <summary>
    /// A date picker whose SelectedValue follows the picked date; SelectionChanged carries the old
    /// date in RemovedItems and the new one in AddedItems.
    /// </summary>
    public class RadDateTimePicker : DatePicker
    {
        /// <summary>
        /// Being a WPF DatePicker, this picker offers dates only, with no time part to pick as
        /// Telerik's date-time picker has.
        /// </summary>
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register(
            "SelectedValue", typeof(DateTime?), typeof(RadDateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((RadDateTimePicker)d).SelectedDate = (DateTime?)e.NewValue));

        public DateTime? SelectedValue
        {
            get { return (DateTime?)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            SelectedValue = SelectedDate;
            SelectionChanged?.Invoke(this, e);
        }
    }

    public class RadRangeBaseValueChangedEventArgs : EventArgs
    {
        internal RadRangeBaseValueChangedEventArgs(double? oldValue, double? newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public double? OldValue { get; }

        public double? NewValue { get; }
    }

    /// <summary>
    /// A number box: the text is read into Value on Enter or when focus leaves, and Value stays
    /// within Minimum and Maximum.
    /// </summary>
    public class RadNumericUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double?), typeof(RadNumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            // Value set from code or a binding is not clamped here (only typed text is), whereas
            // Telerik's control keeps any Value within Minimum and Maximum.
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum { get; set; } = double.MinValue;

        public double Maximum { get; set; } = double.MaxValue;

        public int NumberDecimalDigits { get; set; } = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalDigits;

        public string ContentText
        {
            get { return Text; }
        }

        public event EventHandler<RadRangeBaseValueChangedEventArgs> ValueChanged;

        /// <summary>
        /// No spin buttons, arrow keys or mouse wheel change the value here, unlike Telerik's
        /// control; typed text counts only after Enter or when focus leaves.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Enter)
                ReadText();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            ReadText();
        }

        private void ReadText()
        {
            double typed;
            if (double.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out typed))
                Value = Math.Max(Minimum, Math.Min(Maximum, Math.Round(typed, NumberDecimalDigits)));
            else if (string.IsNullOrWhiteSpace(Text))
                Value = null;
            Text = FormatValue(Value);
        }

        private string FormatValue(double? value)
        {
            return value.HasValue ? value.Value.ToString("F" + NumberDecimalDigits, CultureInfo.CurrentCulture) : string.Empty;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (RadNumericUpDown)d;
            box.Text = box.FormatValue((double?)e.NewValue);
            box.ValueChanged?.Invoke(box, new RadRangeBaseValueChangedEventArgs((double?)e.OldValue, (double?)e.NewValue));
        }
    }

    public class RadRoutedEventArgs : RoutedEventArgs
    {
    }

    /// <summary>
    /// A period with a selected interval; the interval is picked with two date pickers, and each
    /// change of it raises SelectionChanged.
    /// </summary>
    public class RadTimeBar : Control
    {
        public static readonly DependencyProperty SelectionStartProperty = DependencyProperty.Register(
            "SelectionStart", typeof(DateTime), typeof(RadTimeBar),
            new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectionChanged));

        public static readonly DependencyProperty SelectionEndProperty = DependencyProperty.Register(
            "SelectionEnd", typeof(DateTime), typeof(RadTimeBar),
            new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectionChanged));

        public RadTimeBar()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            foreach (var property in new[] { "SelectionStart", "SelectionEnd" })
            {
                var picker = new FrameworkElementFactory(typeof(DatePicker));
                picker.SetBinding(DatePicker.SelectedDateProperty,
                    new Binding(property) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
                panel.AppendChild(picker);
            }
            Template = new ControlTemplate(typeof(RadTimeBar)) { VisualTree = panel };
        }

        /// <summary>
        /// Stored only: the pickers ignore the period and the selection is not kept inside it,
        /// unlike Telerik's time bar.
        /// </summary>
        public DateTime PeriodStart { get; set; }

        public DateTime PeriodEnd { get; set; }

        public DateTime SelectionStart
        {
            get { return (DateTime)GetValue(SelectionStartProperty); }
            set { SetValue(SelectionStartProperty, value); }
        }

        public DateTime SelectionEnd
        {
            get { return (DateTime)GetValue(SelectionEndProperty); }
            set { SetValue(SelectionEndProperty, value); }
        }

        public event EventHandler<RadRoutedEventArgs> SelectionChanged;

        private static void OnSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bar = (RadTimeBar)d;
            bar.SelectionChanged?.Invoke(bar, new RadRoutedEventArgs());
        }
    }

    public class RadTreeView : TreeView
    {
        /// <summary>
        /// Stored only: this tree view starts no drag, so setting IsDragDropEnabled does not turn
        /// on drag and drop as it does in Telerik's tree view.
        /// </summary>
        public bool IsDragDropEnabled { get; set; }

        public bool IsDragPreviewEnabled { get; set; }

        public bool IsDragTooltipEnabled { get; set; }

        public bool IsDropPreviewLineEnabled { get; set; }

        public event SelectionChangedEventHandler SelectionChanged;

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(Selector.SelectionChangedEvent,
                e.OldValue == null ? new object[0] : new[] { e.OldValue },
                e.NewValue == null ? new object[0] : new[] { e.NewValue }));
        }
    }

    public class RadTreeViewItem : TreeViewItem
    {
        /// <summary>
        /// The data item this tree item shows (the item itself when it was added directly).
        /// </summary>
        public object Item
        {
            get
            {
                var owner = ItemsControlFromItemContainer(this);
                return owner != null ? owner.ItemContainerGenerator.ItemFromContainer(this) : this;
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }
    }

    /// <summary>
    /// A font offered by the font combo box.
    /// </summary>
    public class FontFamilyInfo
    {
        public FontFamilyInfo(string displayName, FontFamily fontFamily)
        {
            DisplayName = displayName;
            Source = fontFamily.Source;
        }

        public string DisplayName { get; }

        public string Source { get; }
    }

    public class Windows8Theme
    {
    }

    public static class StyleManager
    {
        /// <summary>
        /// Stored only; no theme is applied to any control here.
        /// </summary>
        public static Windows8Theme ApplicationTheme { get; set; }
    }

    /// <summary>
    /// The controls' text lookup; the program sets its own subclass as Manager.
    /// </summary>
    public class LocalizationManager
    {
        /// <summary>
        /// None of the controls here ask the manager for text, so a subclass set here changes
        /// nothing on screen in this stub.
        /// </summary>
        public static LocalizationManager Manager { get; set; }

        /// <summary>
        /// The text a subclass gives for a key, or null where it gives none.
        /// </summary>
        public virtual string GetStringOverride(string key)
        {
            return null;
        }
    }
}
