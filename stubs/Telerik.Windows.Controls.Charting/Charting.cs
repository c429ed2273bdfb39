// Stand-in for Telerik UI for WPF (charting): only the members this program uses; not the vendor's
// code. The chart holds its data and series mappings as the program sets them; it draws nothing.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls.Charting;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.Charting")]

namespace Telerik.Windows.Controls
{
    public class RadChart : Control
    {
        public ChartDefaultView DefaultView { get; } = new ChartDefaultView();

        public Collection<SeriesMapping> SeriesMappings { get; } = new Collection<SeriesMapping>();

        /// <summary>
        /// Setting this only stores the collection: nothing is drawn, and as a plain property it
        /// cannot take a XAML binding, whereas Telerik's RadChart builds its series from it.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }
    }
}

namespace Telerik.Windows.Controls.Charting
{
    public class ChartDefaultView
    {
        public ChartArea ChartArea { get; } = new ChartArea();

        public ChartLegend ChartLegend { get; } = new ChartLegend();
    }

    public class ChartArea
    {
        public bool SmartLabelsEnabled { get; set; }
    }

    public class ChartLegend
    {
        public Visibility Visibility { get; set; }
    }

    public class SeriesMapping
    {
        public SeriesDefinition SeriesDefinition { get; set; }

        public Collection<ItemMapping> ItemMappings { get; } = new Collection<ItemMapping>();

        public IEnumerable ItemsSource { get; set; }
    }

    public class SeriesDefinition
    {
    }

    public class DoughnutSeriesDefinition : SeriesDefinition
    {
        public RadialLabelSettings LabelSettings { get; set; }
    }

    public class RadialLabelSettings
    {
        public bool ShowConnectors { get; set; }

        public bool SpiderModeEnabled { get; set; }
    }

    public enum DataPointMember
    {
        XCategory,
        YValue
    }

    public class ItemMapping
    {
        public string FieldName { get; set; }

        public DataPointMember DataPointMember { get; set; }
    }
}
