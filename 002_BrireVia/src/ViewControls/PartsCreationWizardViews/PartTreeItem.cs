using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace BrireVia.ViewControls.PartsCreationWizardViews
{
    /// <summary>
    /// One topic of the wizard's outline. The first item of the outline is the measure itself;
    /// its children are the topics that the wizard splits into parts by author.
    /// </summary>
    public class PartTreeItem : INotifyPropertyChanged
    {
        private string _number;

        public PartTreeItem(string text)
        {
            Text = text;
            Items = new ObservableCollection<PartTreeItem>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Text { get; set; }

        public ObservableCollection<PartTreeItem> Items { get; set; }

        public int? AuthorId { get; set; }

        /// <summary>
        /// The project's authors offered for this topic.
        /// </summary>
        public List<Author> Authors { get; set; }

        /// <summary>
        /// The topic's number by its place in the outline, e.g. "2.1"; the measure itself is "0".
        /// </summary>
        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Number"));
            }
        }

        /// <summary>
        /// The number a topic already stored keeps; null for new topics.
        /// </summary>
        public string StaticNumber { get; set; }

        public string GuidId { get; set; }

        /// <summary>
        /// A topic already stored under a measure that has parts; it is shown, not changed.
        /// </summary>
        public bool IsReadOnly { get; set; }
    }
}
