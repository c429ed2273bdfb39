/*
 * Holds one work of a multi-video part as a bindable node with its video items. Title, Description
 * and IsExpanded raise PropertyChanged on every set, even when the value is unchanged; Guid and
 * Items do not. Items starts empty in both constructors, because the three-argument one chains to
 * the parameterless one, so callers can add items at once.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SOLVALIN.MultiVideo
{
    /// <summary>
    /// One work of a multi-video part with its video items.
    /// </summary>
    public class MultiVideoWorkListDto : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        public Guid Guid { get; set; }
        public ObservableCollection<MultiVideoWorkItemListDto> Items { get; set; }

        public MultiVideoWorkListDto()
        {
            this.Items = new ObservableCollection<MultiVideoWorkItemListDto>();
        }

        /// <summary>
        /// Chaining through this() creates Items before the properties are set. The setters then
        /// fire PropertyChanged, but nothing can be subscribed yet.
        /// </summary>
        public MultiVideoWorkListDto(string title, string description, Guid guid)
            : this()
        {
            this.Title = title;
            this.Description = description;
            this.Guid = guid;
        }
    }
}
