/*
 * Turns a project and its non-deleted groups, implementations and parts into one flat list of
 * Gantt rows, indented 0 to 3, and binds that list to ganttDataGrid. Each row keeps its source
 * entity in OriginItem, so that after a grid edit ItemPropertyChanged can copy names and dates
 * back onto the entities. Missing dates are shown as _placeholderDate, taken once for each
 * Refresh. The write-back compares against that value so a placeholder is not saved as a real
 * date. The handler does not save; it only raises IsChanged and NeedToRefresh for the owning view.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SYVORA;
using TelvoNex.Helpers.Base;
using BrireVia.Classes;

namespace BrireVia.ViewControls.SubViews.Project
{
    /// <summary>
    /// Interaction logic for ProjectPlan.xaml
    /// </summary>
    public partial class ProjectPlan : NsUserControlBase
    {
        private List<GanttTaskItem> _tasks = new List<GanttTaskItem>();
        private readonly SYVORA.Project _project;
        private bool _needToRefresh = false;
        /// <summary>
        /// Filler date for rows whose entity has no start or finish date; the write-back treats a
        /// row date equal to this value as "still unset".
        /// </summary>
        private DateTime _placeholderDate;
        public ProjectPlan(ref SYVORA.Project project)
        {
            InitializeComponent();
            _project = project;
            // Matches the grid's column headers by their English text; any header not listed keeps
            // its caption, and every column loses user reordering.
            foreach (var column in ganttDataGrid.Columns)
            {
                var headName = column.Header.ToString();
                column.CanUserReorder = false;
                switch (headName)
                {
                    case "Task": column.Header = "Pavadinimas"; break;
                    case "Start": column.Header = "Pradžia"; break;
                    case "Finish": column.Header = "Pabaiga"; break;
                    // The milestone and assignment columns are hidden, not removed, so they still
                    // exist in Columns.
                    case "Is milestone": column.Visibility = Visibility.Hidden; break;
                    case "Is completed":
                        column.Header = "Ar užbaigtas";
                        // The completion column is display-only here; nothing in the write-back
                        // reads it.
                        column.IsReadOnly = true;
                        break;
                    case "Assignments":
                        column.Visibility = Visibility.Hidden;
                        break;
                }
            }
            // Refresh runs only after the columns are set up, so the first binding already shows
            // the adjusted headers.
            Refresh();

            TelvoNex.HelpProvider.Help.SetKeyword(this, "projektoplanas");
        }

        public void Refresh()
        {
            // Captured once per rebuild so that every filled-in date in this pass has exactly the
            // same value; a fresh DateTime.Now for each row would make the equality checks in
            // ItemPropertyChanged fail.
            _placeholderDate = DateTime.Now;
            _tasks = new List<GanttTaskItem>()
            {
                //Pridejem projekta
                new GanttTaskItem()
                {
                    // The project row's finish uses plan_finish_date, or start_date if that is
                    // empty, which gives a zero-length bar.
                    Name = _project.Title,
                    StartDate = _project.start_date,
                    FinishDate = _project.plan_finish_date.HasValue ? _project.plan_finish_date.Value : _project.start_date,
                    Description = "This is project",
                    Id = _project.ID,
                    Type = GanttEntryType.Project,
                    OriginItem = _project
                }
            };
            //Pridedam prieminiu grupes
            foreach (PriemoneGroup group in _project.PriemoneGroups.Where(t => t.IsDeleted == false))
            {
                // Groups carry no dates of their own, so each group row spans the project: from
                // start_date to finish_date, else plan_finish_date, else the current time. The
                // write-back copies only the title of a group back.
                _tasks.Add(new GanttTaskItem()
                {
                    Name = group.Title,
                    IndentLevel = 1,
                    StartDate = _project.start_date,
                    FinishDate =
                        _project.finish_date.HasValue
                            ? _project.finish_date.Value
                            : (_project.plan_finish_date.HasValue ? _project.plan_finish_date.Value : DateTime.Now),
                    AssignmentsString = group.Title,
                    Description = group.Title,
                    Id = group.id,
                    Type = GanttEntryType.ImplementationGroup,
                    OriginItem = group,
                });
                // Deleted implementations are left out, together with all of their parts.
                foreach (Priemone priemone in group.Priemones.Where(t => t.IsDeleted == false))
                {
                    _tasks.Add(new GanttTaskItem()
                    {
                        Name = priemone.Title,
                        IndentLevel = 2,
                        StartDate = priemone.start_date,
                        FinishDate =
                            priemone.finish_date.HasValue
                                ? priemone.finish_date.Value
                                : (priemone.plan_finish_date.HasValue ? priemone.plan_finish_date.Value : _placeholderDate),
                        AssignmentsString = priemone.Title,
                        Description = priemone.Title,
                        Id = priemone.id,
                        Type = GanttEntryType.Implementation,
                        OriginItem = priemone,
                    });
                    // A part may lack a start date; it then starts at _placeholderDate.
                    foreach (PriemonePart part in priemone.PriemoneParts.Where(t => t.IsDeleted == false))
                    {
                        _tasks.Add(new GanttTaskItem()
                        {
                            Name = part.part_title,
                            IndentLevel = 3,
                            StartDate = part.start_date.HasValue ? part.start_date.Value : _placeholderDate,
                            FinishDate =
                                part.finish_date.HasValue
                                    ? part.finish_date.Value
                                    : (part.plan_finish_date.HasValue ? part.plan_finish_date.Value : _placeholderDate),
                            AssignmentsString = part.part_title,
                            Description = part.part_title,
                            Id = part.ID,
                            Type = GanttEntryType.ImplementationPart,
                            OriginItem = part,
                        });
                    }
                }
            }

            // Passing through an empty list first makes the grid drop its current rows before it
            // binds the rebuilt list.
            ganttDataGrid.DataContext = new List<GanttTaskItem>();
            ganttDataGrid.DataContext = _tasks;
        }

        /// <summary>
        /// Runs for any property change in the grid and copies every row back to its entity, not
        /// only the edited row. Example: a part with no start_date is shown at _placeholderDate; if
        /// the user edits only its title, the start still equals the placeholder, so
        /// part.start_date stays null.
        /// </summary>
        private void ganttDataGrid_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //Atnaujinam EF objektus, po f-jos NEraSavinam
            foreach (var task in _tasks)
            {
                switch (task.Type)
                {
                    case GanttEntryType.Project:
                        var proj = task.OriginItem as SYVORA.Project;
                        if (proj != null)
                        {
                            proj.Title = task.Name;
                            proj.start_date = task.StartDate;
                            // Finish edits go to finish_date when that already holds a value,
                            // otherwise to plan_finish_date.
                            if (proj.finish_date.HasValue)
                                proj.finish_date = task.FinishDate;
                            else
                                proj.plan_finish_date = task.FinishDate;
                        }
                        break;
                    case GanttEntryType.ImplementationGroup:
                        var prieGr = task.OriginItem as PriemoneGroup;
                        if (prieGr != null)
                        {
                            prieGr.Title = task.Name;
                        }
                        break;
                    case GanttEntryType.Implementation:
                        var prie = task.OriginItem as Priemone;
                        if (prie != null)
                        {
                            prie.Title = task.Name;
                            prie.start_date = task.StartDate;
                            // Actual finish wins. Otherwise the planned finish is written only if
                            // one existed or the user moved the bar off the placeholder.
                            if (prie.finish_date.HasValue)
                                prie.finish_date = task.FinishDate;
                            else if (prie.plan_finish_date.HasValue || task.FinishDate != _placeholderDate)
                                prie.plan_finish_date = task.FinishDate;
                        }
                        break;
                    case GanttEntryType.ImplementationPart:
                        var part = task.OriginItem as PriemonePart;
                        if (part != null)
                        {
                            part.part_title = task.Name;
                            // A part's start stays null unless it already had one or the row's
                            // start was moved away from the placeholder.
                            if (part.start_date.HasValue || task.StartDate != _placeholderDate)
                                part.start_date = task.StartDate;
                            if (part.finish_date.HasValue)
                                part.finish_date = task.FinishDate;
                            else if (part.plan_finish_date.HasValue || task.FinishDate != _placeholderDate)
                                part.plan_finish_date = task.FinishDate;
                        }
                        break;
                }
            }
            // Tells the owner that the entities have been changed in place and the rows may need
            // rebuilding.
            _needToRefresh = true;
            IsChanged = true;
        }

        /// <summary>
        /// Read-only outside the control; only an edit in ItemPropertyChanged sets it.
        /// </summary>
        public bool NeedToRefresh
        {
            get
            {
                return _needToRefresh;
            }
        }

        #region "isChanged"
        public bool IsChanged
        {
            get { return (bool)GetValue(IsChangedProperty); }
            set { SetValue(IsChangedProperty, value); }
        }

        public static readonly DependencyProperty IsChangedProperty =
            DependencyProperty.Register("IsChanged", typeof(bool), typeof(ProjectPlan), new PropertyMetadata(false));
        #endregion
    }
}
