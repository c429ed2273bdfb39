/*
 * Describes one row of a Gantt chart: an id and name, an indent depth, start, finish and
 * current-completion dates, assignment and description text, an entry type, and the object the row
 * was built from. It is a plain property bag: setters store values unchecked and raise no change
 * events, so a bound view does not refresh on its own.
 */
using System;
using System.ComponentModel;

namespace BrireVia.Classes
{
    public class GanttTaskItem
    {
        private int _id;
        private string _name;
        /// <summary>
        /// No range check; a negative or very deep level is stored as given.
        /// </summary>
        private int _indentLevel;
        /// <summary>
        /// Unset DateTime fields stay at DateTime.MinValue, so a row that was never given dates
        /// still has values, not nulls.
        /// </summary>
        private DateTime _startDate;
        private DateTime _finishDate;
        private DateTime _completionCurrentDate;
        private string _assignmentsString;
        private string _description;
        /// <summary>
        /// Unset, this holds the enum's zero value.
        /// </summary>
        private GanttEntryType _type;
        /// <summary>
        /// Typed as object, so readers must cast it back to the type they put in.
        /// </summary>
        private object _originItem;

        public int Id
        {
            get => _id;
            set => _id = value;
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public int IndentLevel
        {
            get => _indentLevel;
            set => _indentLevel = value;
        }

        public DateTime StartDate
        {
            get => _startDate;
            set => _startDate = value;
        }

        public DateTime FinishDate
        {
            get => _finishDate;
            set => _finishDate = value;
        }

        public DateTime CompletionCurrentDate
        {
            get => _completionCurrentDate;
            set => _completionCurrentDate = value;
        }

        public string AssignmentsString
        {
            get => _assignmentsString;
            set => _assignmentsString = value;
        }

        public string Description
        {
            get => _description;
            set => _description = value;
        }

        public GanttEntryType Type
        {
            get => _type;
            set => _type = value;
        }

        public object OriginItem
        {
            get => _originItem;
            set => _originItem = value;
        }
    }
}
