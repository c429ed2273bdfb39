/*
 * Holds one video item of a multi-video work as a bindable row. Setting Title or Description
 * raises PropertyChanged, so a bound view refreshes, while setting Guid raises nothing.
 */
using System;
using System.ComponentModel;

namespace SOLVALIN.MultiVideo
{
    /// <summary>
    /// One video item of a multi-video work.
    /// </summary>
    public class MultiVideoWorkItemListDto : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so a subscriber removed on another thread
            // between the null check and the call cannot leave a null delegate to invoke.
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

        public Guid Guid { get; set; }

        public MultiVideoWorkItemListDto()
        {
        }

        public MultiVideoWorkItemListDto(string title, string description, Guid guid)
        {
            this.Title = title;
            this.Description = description;
            this.Guid = guid;
        }
    }
}
