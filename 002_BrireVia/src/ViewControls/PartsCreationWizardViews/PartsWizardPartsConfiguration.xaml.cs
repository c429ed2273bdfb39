using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using SYVORA;
using TelvoNex;
using TelvoNex.Helpers.Base;

namespace BrireVia.ViewControls.PartsCreationWizardViews
{
    /// <summary>
    /// Interaction logic for PartsWizardPartsConfiguration.xaml: the outline of the measure chosen
    /// in the previous step, its topics and their authors. The outline goes into CascadeData["03"]:
    /// one root item (the measure) whose children are the topics.
    /// </summary>
    public partial class PartsWizardPartsConfiguration : NsUserControlBase, IWizardViewControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Prefixed with "03" for the same reason as the other steps: all steps register these
        /// names on one owner type.
        /// </summary>
        public static readonly DependencyProperty AllowNextProperty = DependencyProperty.Register("03AllowNext", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty AllowBackProperty = DependencyProperty.Register("03AllowBack", typeof(bool), typeof(RibbonButtonsStates),
                new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty IsFirstProperty = DependencyProperty.Register("03IsFirst", typeof(bool), typeof(RibbonButtonsStates),
                new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty IsLastProperty = DependencyProperty.Register("03IsLast", typeof(bool), typeof(RibbonButtonsStates),
                new PropertyMetadata(default(bool)));

        private readonly Project _entityProject;
        private ImpItem _impItem;
        private List<Author> _authors;
        private ObservableCollection<PartTreeItem> _outline;

        public event PropertyChangedEventHandler PropertyChanged;

        public PartsWizardPartsConfiguration(Project entityProject)
        {
            InitializeComponent();
            _entityProject = entityProject;
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public string Title => "Temų struktūra";
        public string Description => "Temų ir jų autorių nurodymas.";

        public bool AllowNext
        {
            get => (bool)GetValue(AllowNextProperty);
            set => SetValue(AllowNextProperty, value);
        }

        public bool AllowBack
        {
            get => (bool)GetValue(AllowBackProperty);
            set => SetValue(AllowBackProperty, value);
        }

        public bool IsFirst
        {
            get => (bool)GetValue(IsFirstProperty);
            set => SetValue(IsFirstProperty, value);
        }

        public bool IsLast
        {
            get => (bool)GetValue(IsLastProperty);
            set => SetValue(IsLastProperty, value);
        }

        public bool IsContentChanged { get; set; }

        public bool IsSaveEnabled { get { return (IsLast && IsContentChanged); } set { } }

        public Dictionary<string, object> CascadeData { get; set; }

        /// <summary>
        /// Builds the outline again only when another measure was chosen, so edits survive a step
        /// back and forth.
        /// </summary>
        public void UpdateData()
        {
            var impItem = CascadeData.ContainsKey("02") ? CascadeData["02"] as ImpItem : null;
            if (impItem == null) return;

            if (impItem != _impItem)
            {
                Log.WriteLog(LogLevel.Trace, "BrireVia.ViewControls.PartsCreationWizardViews.PartsWizardPartsConfiguration.UpdateData()",
                    $"Building outline for implementation {impItem.Id}");
                _impItem = impItem;
                BuildOutline();
            }

            CascadeData["03"] = _outline;
            UpdateStates();
        }

        /// <summary>
        /// A measure that already has parts keeps its stored topics read only; new topics are only
        /// added to it. A measure without parts shows its stored topics for editing, and the
        /// outline replaces them.
        /// </summary>
        private void BuildOutline()
        {
            var imple = _impItem.Imp;
            var readOnly = imple.PriemoneParts.Any(p => !p.IsDeleted);

            _authors = _entityProject.j_project_users.Where(t => t.IsAuthor && !t.IsDeleted)
                .Select(t => new Author {Id = t.User.ID, Name = t.User.Full_name}).ToList();

            var root = new PartTreeItem(imple.Title)
            {
                Number = "0",
                StaticNumber = "0",
                GuidId = imple.TopicTree != null ? imple.TopicTree.GuidID : Guid.NewGuid().ToString(),
                Authors = _authors,
                IsReadOnly = readOnly
            };
            if (imple.TopicTree != null) AddStoredTopics(root, imple.TopicTree.TopicTree1, readOnly);

            _outline = new ObservableCollection<PartTreeItem> {root};
            Renumber(root);
            outlineTree.ItemsSource = _outline;
        }

        private void AddStoredTopics(PartTreeItem parent, IEnumerable<TopicTree> topics, bool readOnly)
        {
            foreach (var topic in topics.OrderBy(t => t.ID))
            {
                var item = new PartTreeItem(topic.TopicTitle)
                {
                    Number = topic.TopicNumber,
                    StaticNumber = readOnly ? topic.TopicNumber : null,
                    GuidId = topic.GuidID,
                    AuthorId = topic.AuthorID,
                    Authors = _authors,
                    IsReadOnly = readOnly
                };
                AddStoredTopics(item, topic.TopicTree1, readOnly);
                parent.Items.Add(item);
            }
        }

        /// <summary>
        /// Numbers the topics by their place: "1", "2" under the measure, "2.1" under topic 2. A
        /// stored read-only topic keeps its number.
        /// </summary>
        private static void Renumber(PartTreeItem parent)
        {
            for (var i = 0; i < parent.Items.Count; i++)
            {
                var item = parent.Items[i];
                item.Number = item.StaticNumber ?? (parent.Number == "0" ? (i + 1).ToString() : parent.Number + "." + (i + 1));
                Renumber(item);
            }
        }

        /// <summary>
        /// There is something to create once the outline holds a topic that is not stored yet.
        /// </summary>
        private void UpdateStates()
        {
            IsContentChanged = _outline != null && _outline.First().Items.Any(t => !t.IsReadOnly);
            AllowNext = IsContentChanged;
            OnPropertyChanged("AllowNext");
            OnPropertyChanged("IsSaveEnabled");
        }

        private PartTreeItem NewTopic(PartTreeItem parent)
        {
            return new PartTreeItem("Nauja tema")
            {
                AuthorId = parent.AuthorId,
                Authors = _authors,
                GuidId = Guid.NewGuid().ToString()
            };
        }

        private PartTreeItem FindParent(PartTreeItem parent, PartTreeItem child)
        {
            if (parent.Items.Contains(child)) return parent;
            return parent.Items.Select(t => FindParent(t, child)).FirstOrDefault(t => t != null);
        }

        private void addTopicBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_outline == null) return;
            var root = _outline.First();
            root.Items.Add(NewTopic(root));
            Renumber(root);
            UpdateStates();
        }

        /// <summary>
        /// A subtopic goes under the measure or under a topic that is not stored yet; topics under a
        /// stored read-only topic would not be created.
        /// </summary>
        private void addSubTopicBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_outline == null) return;
            var root = _outline.First();
            var selected = outlineTree.SelectedItem as PartTreeItem;
            if (selected == null || (selected.IsReadOnly && selected != root)) return;
            selected.Items.Add(NewTopic(selected));
            Renumber(root);
            UpdateStates();
        }

        private void deleteTopicBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_outline == null) return;
            var root = _outline.First();
            var selected = outlineTree.SelectedItem as PartTreeItem;
            if (selected == null || selected == root || selected.IsReadOnly) return;
            FindParent(root, selected)?.Items.Remove(selected);
            Renumber(root);
            UpdateStates();
        }
    }
}
