// Stand-in for Telerik UI for WPF (grid view): only the members this program uses; not the vendor's
// code. The grid is a WPF DataGrid; it filters and groups by the descriptors it is given, opens
// row details through its toggle column, and writes its rows as an ExcelML workbook.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.GridView
{
    public enum ExportFormat
    {
        ExcelML
    }

    public class GridViewExportOptions
    {
        public ExportFormat Format { get; set; }

        public Encoding Encoding { get; set; }

        public bool ShowColumnHeaders { get; set; }

        public bool ShowColumnFooters { get; set; }

        public bool ShowGroupFooters { get; set; }
    }

    public class RowDetailsVisibilityChangingEventArgs : EventArgs
    {
        internal RowDetailsVisibilityChangingEventArgs(DataGridRow row)
        {
            Row = row;
        }

        public DataGridRow Row { get; }
    }
}

namespace Telerik.Windows.Controls
{
    public class DataControl : DataGrid
    {
    }

    public class SelectionChangeEventArgs : EventArgs
    {
        internal SelectionChangeEventArgs(IList addedItems)
        {
            AddedItems = addedItems;
        }

        public IList AddedItems { get; }
    }

    public class RadGridView : DataControl
    {
        private const string SpreadsheetNamespace = "urn:schemas-microsoft-com:office:spreadsheet";

        public RadGridView()
        {
            // Row details open only through GridViewToggleRowDetailsColumn.
            RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;
            FilterDescriptors = new ObservableCollection<FilterDescriptor>();
            // Only adding or removing descriptors reapplies them here. Changing the Member or
            // Value of a descriptor already in the collection takes effect only at the next
            // collection or ItemsSource change, whereas Telerik's grid reacts to descriptor
            // changes.
            FilterDescriptors.CollectionChanged += (sender, e) => ApplyDescriptors();
            GroupDescriptors = new ObservableCollection<GroupDescriptor>();
            GroupDescriptors.CollectionChanged += (sender, e) => ApplyDescriptors();
        }

        /// <summary>
        /// Stored only: no group panel is shown, so users cannot group by dragging column headers
        /// as in Telerik's grid.
        /// </summary>
        public bool ShowGroupPanel { get; set; }

        public ObservableCollection<FilterDescriptor> FilterDescriptors { get; }

        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; }

        /// <summary>
        /// Raised on the grid itself after its selected rows change (the grid's handlers take
        /// this event, not the WPF selector's routed one).
        /// </summary>
        public new event EventHandler<SelectionChangeEventArgs> SelectionChanged;

        public event EventHandler<RowDetailsVisibilityChangingEventArgs> RowDetailsVisibilityChanging;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Only the added rows are passed on; Telerik's arguments also carry RemovedItems.
            SelectionChanged?.Invoke(this, new SelectionChangeEventArgs(e.AddedItems));
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            ApplyDescriptors();
        }

        private void ApplyDescriptors()
        {
            if (Items.CanFilter)
                Items.Filter = FilterDescriptors.Count == 0
                    ? null
                    : new Predicate<object>(item => FilterDescriptors.All(filter => filter.Matches(item)));
            if (Items.CanGroup)
            {
                Items.GroupDescriptions.Clear();
                foreach (var group in GroupDescriptors)
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(group.Member));
                if (GroupDescriptors.Count > 0 && GroupStyle.Count == 0)
                {
                    // Each group is headed by its value, e.g. the project title.
                    var header = new FrameworkElementFactory(typeof(TextBlock));
                    // The header shows the group's value alone; DisplayContent is never read in
                    // this stub.
                    header.SetBinding(TextBlock.TextProperty, new Binding("Name"));
                    header.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
                    GroupStyle.Add(new GroupStyle { HeaderTemplate = new DataTemplate { VisualTree = header } });
                }
            }
        }

        internal void ToggleRowDetails(DataGridRow row)
        {
            RowDetailsVisibilityChanging?.Invoke(this, new RowDetailsVisibilityChangingEventArgs(row));
            row.DetailsVisibility = row.DetailsVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Writes the rows shown (filtered, in view order) as an ExcelML workbook, one cell per
        /// bound column; footers are not written, as the grid has none.
        /// </summary>
        public void Export(Stream stream, GridViewExportOptions options)
        {
            const string ss = SpreadsheetNamespace;
            var columns = Columns.OfType<DataGridBoundColumn>().Where(c => c.Binding is Binding).ToList();
            var settings = new XmlWriterSettings { Encoding = options.Encoding ?? Encoding.UTF8, Indent = true };
            using (var writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartDocument();
                writer.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                writer.WriteStartElement("Workbook", ss);
                writer.WriteAttributeString("xmlns", "ss", null, ss);
                writer.WriteStartElement("Worksheet", ss);
                writer.WriteAttributeString("Name", ss, string.IsNullOrEmpty(Name) ? "Sheet1" : Name);
                writer.WriteStartElement("Table", ss);
                if (options.ShowColumnHeaders)
                    WriteRow(writer, columns.Select(c => c.Header));
                foreach (var item in Items)
                {
                    if (item == CollectionView.NewItemPlaceholder)
                        continue;
                    WriteRow(writer, columns.Select(c => ReadPath(item, ((Binding)c.Binding).Path?.Path)));
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        private static void WriteRow(XmlWriter writer, IEnumerable values)
        {
            const string ss = SpreadsheetNamespace;
            writer.WriteStartElement("Row", ss);
            foreach (var value in values)
            {
                var number = value is IConvertible && !(value is string) && !(value is bool) && !(value is DateTime) && !(value is char);
                writer.WriteStartElement("Cell", ss);
                writer.WriteStartElement("Data", ss);
                writer.WriteAttributeString("Type", ss, number ? "Number" : "String");
                writer.WriteString(number
                    ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)
                    : Convert.ToString(value));
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private static object ReadPath(object item, string path)
        {
            if (string.IsNullOrEmpty(path))
                return item;
            foreach (var name in path.Split('.'))
            {
                var property = item?.GetType().GetProperty(name);
                item = property?.GetValue(item);
            }
            return item;
        }
    }

    public class GridViewDataColumn : DataGridTextColumn
    {
        public Binding DataMemberBinding
        {
            get { return Binding as Binding; }
            set { Binding = value; }
        }
    }

    public class GridViewImageColumn : GridViewDataColumn
    {
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var image = new Image { Stretch = Stretch.None };
            if (Binding != null)
                BindingOperations.SetBinding(image, Image.SourceProperty, Binding);
            return image;
        }
    }

    /// <summary>
    /// A button per row that opens and closes the row's details.
    /// </summary>
    public class GridViewToggleRowDetailsColumn : DataGridColumn
    {
        public GridViewToggleRowDetailsColumn()
        {
            IsReadOnly = true;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var button = new ToggleButton { Content = "+", MinWidth = 18 };
            button.Click += (sender, e) =>
            {
                var row = DataGridRow.GetRowContainingElement(cell);
                var grid = DataGridOwner as RadGridView;
                if (row != null && grid != null)
                    grid.ToggleRowDetails(row);
                button.IsChecked = row != null && row.DetailsVisibility == Visibility.Visible;
            };
            return button;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return GenerateElement(cell, dataItem);
        }
    }
}

namespace Telerik.Windows.Data
{
    public enum FilterOperator
    {
        IsEqualTo
    }

    /// <summary>
    /// Keeps the rows whose Member property equals Value (IsEqualTo is the one operator in use).
    /// </summary>
    public class FilterDescriptor
    {
        public string Member { get; set; }

        public FilterOperator Operator { get; set; }

        public object Value { get; set; }

        internal bool Matches(object item)
        {
            var property = item?.GetType().GetProperty(Member);
            // Operator is ignored, so every descriptor tests equality with Equals, and a row
            // without the Member property passes; Telerik's descriptor honours its operator.
            return property == null || Equals(property.GetValue(item), Value);
        }
    }

    public class GroupDescriptor
    {
        public string Member { get; set; }

        public object DisplayContent { get; set; }
    }
}
