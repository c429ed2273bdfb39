// Stand-in for DlhSoft's Gantt chart data grid: only the members this program uses; not the
// vendor's code. A data grid (no chart) over the task list given as DataContext, with the task
// columns the program renames; a committed cell edit raises ItemPropertyChanged.
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;

namespace DlhSoft.Windows.Controls
{
    public class GanttChartDataGrid : DataGrid
    {
        public GanttChartDataGrid()
        {
            AutoGenerateColumns = false;
            SetBinding(ItemsSourceProperty, new Binding());
            Columns.Add(new DataGridTextColumn { Header = "Task", Binding = new Binding("Name") });
            Columns.Add(new DataGridTextColumn { Header = "Start", Binding = new Binding("StartDate") });
            Columns.Add(new DataGridTextColumn { Header = "Finish", Binding = new Binding("FinishDate") });
            Columns.Add(new DataGridTextColumn { Header = "Assignments", Binding = new Binding("AssignmentsString") });
        }

        public event PropertyChangedEventHandler ItemPropertyChanged;

        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);
            if (e.Cancel || e.EditAction != DataGridEditAction.Commit)
                return;
            // The edited value reaches the item only after this event, so the notice is queued.
            var item = e.Row.Item;
            var property = e.Column.SortMemberPath;
            Dispatcher.BeginInvoke(new Action(() => ItemPropertyChanged?.Invoke(item, new PropertyChangedEventArgs(property))));
        }
    }
}
