/*
 * Serializable data model for a document being edited. xDoc carries the document's paths,
 * identity, title, topic and comment collections, users and flags. xDocComment is one comment in a
 * thread tree that holds its replies in ChildComment. It raises PropertyChanged for its
 * display-facing members so views stay in sync, while the plain auto-properties for position, ids
 * and state raise nothing. Comment is a display string built from the stored text, the author name
 * and an optional date.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using SOLVALIN.Workflow;

namespace SOLVALIN.xDocControl
{
    [Serializable]
    public class xDoc
    {
        public string FilePath { get; set; }
        public string MetaPath { get; set; }
        public string MediaPath { get; set; }
        public Guid FileGuid { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// These collections are not created here and stay null until a caller assigns them.
        /// </summary>
        public ObservableCollection<xDocPartTopic> PartsTopics { get; set; }
        public ObservableCollection<xDocComment> PartsComments { get; set; }

        public xDocUser User { get; set; }
        public List<xDocUser> Users { get; set; }

        public int Version { get; set; }

        public bool IsTrackChangesEnabled { get; set; }
        public bool IsNewFile { get; set; }
        public bool IsLocalFile { get; set; }
        public int PartId { get; set; }
    }

    [Serializable]
    public class xDocComment : INotifyPropertyChanged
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

        private bool _isEnabled = false;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                this.OnPropertyChanged("IsEnabled");
            }
        }

        private bool _isSoftEnabled = false;
        public bool IsSoftEnabled
        {
            get { return _isSoftEnabled; }
            set
            {
                _isSoftEnabled = value;
                this.OnPropertyChanged("IsSoftEnabled");
            }
        }

        private string _text = string.Empty;
        public string Comment
        {
            // Builds the text, then " : ", then the author name, then a space and Date formatted
            // as yyyy-MM-dd HH:mm when Date has a value. With text "ok", no author and no date,
            // the result is "ok : ".
            get { return _text + " : " + this.AuthorName + (this.Date.HasValue ? string.Format(" {0}", this.Date.Value.ToString("yyyy-MM-dd HH:mm")) : ""); }
            // Stores the raw value in the same field as Text, so reading Comment back returns the
            // decorated string rather than what was assigned.
            set 
            {
                _text = value;
                OnPropertyChanged("Comment"); 
            }
        }

        public string Text
        {
            get { return _text; }
            // Raises only "Comment", so bindings to Comment refresh, but a binding to Text itself
            // is not notified.
            set
            {
                _text = value;
                OnPropertyChanged("Comment");
            }
        }

        /// <summary>
        /// Reads as empty when Author is null. Setting it creates an xDocUser on demand and writes
        /// its Name. Assigning Author directly raises no notification for AuthorName or Comment.
        /// </summary>
        public string AuthorName
        {
            get { return this.Author != null ? this.Author.Name : ""; }
            set
            {
                if (this.Author == null) this.Author = new xDocUser();
                this.Author.Name = value;
                OnPropertyChanged("AuthorName");
            }
        }

        public long Id { get; set; }
        public string Guid { get; set; }
        public xDocUser Author { get; set; }
        public string CommentedText { get; set; }
        public int CommentStart { get; set; }
        public int CommentEnd { get; set; }
        public int PartId { get; set; }
        public string ParentGuid { get; set; }
        public int CommentIndex { get; set; }
        public CommentState State { get; set; }
        public int? ParentId { get; set; }
        public ObservableCollection<xDocComment> ChildComment { get; set; }
        public bool NeedPmAdvice { get; set; }
        public bool PmResolved { get; set; }
        public string AnnotationId { get; set; }
        public DateTime? Date { get; set; }

        /// <summary>
        /// Overrides the false field initializers, so new comments start enabled and soft-enabled.
        /// They also start Unchanged, with an empty child list so replies can be added without a
        /// null check.
        /// </summary>
        public xDocComment()
        {
            this.ChildComment = new ObservableCollection<xDocComment>();
            this.State = CommentState.Unchanged;
            this.IsEnabled = true;
            this.IsSoftEnabled = true;
        }
    }
}
