/*
 * One node of a recursive topic tree. PartsTopics holds child nodes of the same type and starts
 * empty, so a tree of any depth is built by adding to it. IsSelected, IsExpanded, TopicHeader and
 * Number raise PropertyChanged on each set for bound views. ID, GUID, DepthLevel and PartsTopics
 * do not, so replacing the PartsTopics collection itself is not announced.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SOLVALIN.xDocControl
{
    /// <summary>
    /// One topic of the document's topic tree; PartsTopics holds its sub-topics.
    /// </summary>
    [Serializable]
    public class xDocPartTopic : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is read into a local before the null check, so a concurrent unsubscribe cannot
        /// leave a null delegate to call.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private bool _isSelected = false;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        private bool _isExpanded = false;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        private string _topicHeader;
        public string TopicHeader
        {
            get { return _topicHeader; }
            set { _topicHeader = value; OnPropertyChanged("TopicHeader"); }
        }

        private string _number;
        public string Number
        {
            get { return _number; }
            set { _number = value; OnPropertyChanged("Number"); }
        }

        public int ID { get; set; }
        public Guid GUID { get; set; }
        public int DepthLevel { get; set; }
        public ObservableCollection<xDocPartTopic> PartsTopics { get; set; }

        public xDocPartTopic()
        {
            this.PartsTopics = new ObservableCollection<xDocPartTopic>();
        }
    }
}
