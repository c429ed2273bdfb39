/*
 * Runs a three-step wizard that splits an implementation's topic tree into parts by author and
 * stores the result on that implementation. The steps hand one shared CascadeData dictionary
 * forward, and the create button reads the tree under key "03" and the chosen implementation under
 * key "02" from the last step. ProceedParts flattens the tree into per-author copies, using
 * _currentElement and _procededItems as shared scratch state that createBtn_Click resets before
 * each run. Consecutive entries with the same author are then grouped, each group becomes a new
 * numbered PriemonePart, and the implementation's TopicTree is replaced or extended.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Galvetix.Base;
using SYVORA;
using TelvoNex;
using TelvoNex.Helpers.Base;
using NSVCDAL;
using Telerik.Windows.Controls;
using TopicTree = SYVORA.TopicTree;

namespace BrireVia.Forms
{
    /// <summary>
    ///     Interaction logic for PartsCreationWizard.xaml
    /// </summary>
    public partial class PartsCreationWizard : NsWindowBase
    {
        private readonly Project _entityProject;
        /// <summary>
        /// Holds the steps in display order, and _currentStep indexes into it, starting at 0.
        /// </summary>
        private readonly List<IWizardViewControl> _wizardSteps = new List<IWizardViewControl>();
        private readonly int _selectedImpId;

        /// <summary>
        /// Scratch output of ProceedParts: the list of per-author copies in tree order, rebuilt on
        /// every create.
        /// </summary>
        private ObservableCollection<ViewControls.PartsCreationWizardViews.PartTreeItem> _procededItems =
            new ObservableCollection<ViewControls.PartsCreationWizardViews.PartTreeItem>();
        private ViewControls.PartsCreationWizardViews.PartTreeItem _currentElement = null;
        private int _currentStep;

        /// <summary>
        /// Set only after a create finishes, and exposed through NeedToSave so the caller can tell
        /// whether the implementation was changed.
        /// </summary>
        private bool _needToSave;

        public PartsCreationWizard(Project entityProject, int selectedImpId)
        {
            Log.WriteLog(LogLevel.Debug, GetType().FullName + ".PartsCreationWizard(...)", "Wizard started");
            InitializeComponent();
            _entityProject = entityProject;
            _selectedImpId = selectedImpId;
            InitSteps();
        }

        public bool NeedToSave
        {
            get { return _needToSave; }
        }

        private void InitSteps()
        {
            Log.WriteLog(LogLevel.Debug, GetType().FullName + ".InitSteps()", "Initializing steps");
            try
            {
                var step1 = new ViewControls.PartsCreationWizardViews.PartsWizardImplementationSelection(_entityProject, _selectedImpId)
                {
                    AllowBack = false,
                    AllowNext = true,
                    IsFirst = true,
                    IsLast = false,
                    IsContentChanged = false
                };

                var step2 = new ViewControls.PartsCreationWizardViews.PartsWizardPartsConfiguration(_entityProject)
                    {
                        AllowBack = true,
                        AllowNext = true,
                        IsFirst = false,
                        IsLast = false
                    };

                var step3 = new ViewControls.PartsCreationWizardViews.PartsWizardFinalization(_entityProject)
                    {
                        AllowBack = true,
                        AllowNext = false,
                        IsFirst = false,
                        IsLast = true
                    };

                _wizardSteps.Add(step1);
                _wizardSteps.Add(step2);
                _wizardSteps.Add(step3);
                Log.WriteLog(LogLevel.Debug, GetType().FullName + ".InitSteps()", "Initializing data");

                // This dictionary becomes the one shared object that StepForward passes by
                // reference to every later step.
                _wizardSteps[0].CascadeData = _wizardSteps[0].CascadeData ?? new Dictionary<string, object>();

                _wizardSteps[0].UpdateData();

                wizardStepContent.Content = _wizardSteps[0];
                Log.WriteLog(LogLevel.Debug, GetType().FullName + ".InitSteps()", "Updating states");
                UpdateStates();
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so the window may still open with no step
                // shown.
                Log.WriteLog(LogLevel.Error, GetType().FullName + ".InitSteps()", "Unexpected error", e);
            }
        }

        private void StepBack()
        {
            Log.WriteLog(LogLevel.Debug, GetType().FullName + ".StepBack()", string.Format("Current step {0}", _currentStep));
            // Only valid when _currentStep is above 0; the first step sets AllowBack to false, so
            // the bound back button stays disabled there.
            wizardStepContent.Content = _wizardSteps[_currentStep - 1];
            // The changed flag travels back with the user, while CascadeData stays as the earlier
            // step already holds it.
            _wizardSteps[_currentStep - 1].IsContentChanged = _wizardSteps[_currentStep].IsContentChanged;
            _currentStep--;
            UpdateStates();
        }

        private void StepForward()
        {
            Log.WriteLog(LogLevel.Debug, GetType().FullName + ".StepForward()", string.Format("Current step {0}", _currentStep));
            // The next step receives the same dictionary instance, so its edits are visible to
            // every step that shares it.
            _wizardSteps[_currentStep + 1].CascadeData = _wizardSteps[_currentStep].CascadeData;
            _wizardSteps[_currentStep + 1].IsContentChanged = _wizardSteps[_currentStep].IsContentChanged;
            // UpdateData runs before the step is shown, so it can rebuild its view from the data
            // handed to it.
            _wizardSteps[_currentStep + 1].UpdateData();
            wizardStepContent.Content = _wizardSteps[_currentStep + 1];
            _currentStep++;
            UpdateStates();
        }

        private void UpdateStates()
        {
            Log.WriteLog(LogLevel.Debug, GetType().FullName + ".UpdateStates()", "Updating states");
            try
            {
                SideBar.Items.Clear();

                // The sidebar lists only the steps reached so far, each as a title item followed
                // by a disabled italic description item, with the current title in bold.
                for (var i = 0; i <= _currentStep; i++)
                {
                    var lbItem = new RadListBoxItem();
                    var tb = new TextBlock {FontSize = 14, Text = _wizardSteps[i].Title, TextWrapping = TextWrapping.Wrap};
                    if (i == _currentStep)
                    {
                        tb.FontWeight = FontWeights.Bold;
                    }

                    lbItem.Content = tb;
                    // Every title after the first gets 15 extra units of top margin to separate it
                    // from the previous step's description.
                    if (i > 0)

                        lbItem.Margin = new Thickness(lbItem.Margin.Left, lbItem.Margin.Top + 15, lbItem.Margin.Right,
                                                  lbItem.Margin.Bottom);
                    SideBar.Items.Add(lbItem);

                    var innerItem = new RadListBoxItem();
                    var tbInner = new TextBlock {FontSize = 12, Text = _wizardSteps[i].Description, TextWrapping = TextWrapping.Wrap};

                    innerItem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                    innerItem.FontStyle = FontStyles.Italic;
                    innerItem.Content = tbInner;
                    innerItem.IsEnabled = false;
                    innerItem.VerticalContentAlignment = VerticalAlignment.Top;
                    SideBar.Items.Add(innerItem);
                }

                // Old bindings are cleared first so the buttons follow only the current step's
                // AllowBack, AllowNext and IsSaveEnabled, not those of a step already left.
                BindingOperations.ClearAllBindings(backBtn);
                var back = new Binding
                {
                    Source = _wizardSteps[_currentStep],
                    Path = new PropertyPath("AllowBack"),
                    Mode = BindingMode.TwoWay
                };
                backBtn.SetBinding(IsEnabledProperty, back);

                BindingOperations.ClearAllBindings(nextBtn);
                var next = new Binding
                {
                    Source = _wizardSteps[_currentStep],
                    Path = new PropertyPath("AllowNext"),
                    Mode = BindingMode.TwoWay
                };
                nextBtn.SetBinding(IsEnabledProperty, next);


                BindingOperations.ClearAllBindings(createBtn);
                var create = new Binding
                {
                    Source = _wizardSteps[_currentStep],
                    Path = new PropertyPath("IsSaveEnabled"),
                    Mode = BindingMode.TwoWay
                };
                createBtn.SetBinding(IsEnabledProperty, create);
            }
            catch (Exception e)
            {
                Log.WriteLog(LogLevel.Error, GetType().FullName + ".UpdateStates()", "Error updating states", e);
            }
        }

        private void backBtn_Click(object sender, RoutedEventArgs e)
        {
            StepBack();
        }

        private void nextBtn_Click(object sender, RoutedEventArgs e)
        {
            StepForward();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Returns the root's children from the last step's "03" tree. When the root is read-only,
        /// only its non-read-only direct children are kept, in a new collection; deeper read-only
        /// items are not filtered here.
        /// </summary>
        private ObservableCollection<ViewControls.PartsCreationWizardViews.PartTreeItem> GetItemsForProcessing()
        {
            var data = _wizardSteps[_wizardSteps.Count() - 1].CascadeData;
            var treeCollection = data["03"] as ObservableCollection<ViewControls.PartsCreationWizardViews.PartTreeItem>;
            if (treeCollection.First().IsReadOnly)
            {
                return new ObservableCollection<ViewControls.PartsCreationWizardViews.PartTreeItem>(
                    treeCollection.First()
                                  .Items.Where(t => !t.IsReadOnly)
                                  .ToList());
            }
            return treeCollection.First().Items;
        }

        private void createBtn_Click(object sender, RoutedEventArgs e)
        {
            var data = _wizardSteps[_wizardSteps.Count() - 1].CascadeData;
            // Without both the tree and the chosen implementation there is nothing to build, so
            // the click does nothing.
            if (!data.ContainsKey("03") || !data.ContainsKey("02"))
            {
                return;
            }

            _currentElement = null;
            _procededItems =
                new ObservableCollection<ViewControls.PartsCreationWizardViews.PartTreeItem>();
            var treeCollection = data["03"] as ObservableCollection<ViewControls.PartsCreationWizardViews.PartTreeItem>;

            _currentElement = null;
            _procededItems =
                new ObservableCollection<ViewControls.PartsCreationWizardViews.PartTreeItem>();

            try
            {
                // Starts at the top level with a null parent, which makes ProceedParts push each
                // finished entry into _procededItems.
                ProceedParts(null, GetItemsForProcessing());
            }
            catch (Exception)
            {
                // ProceedParts has already logged the error; the wizard stays open and nothing on
                // the implementation has been touched yet.
                return;
            }

            var imp = data["02"] as ViewControls.PartsCreationWizardViews.ImpItem;
            var imple = imp.Imp;

            // New part numbers continue after the highest existing nr. The maximum is taken before
            // existing parts are marked deleted, so deleted ones count too; for example, existing
            // max 4 and three groups give 5, 6 and 7.
            var sequenceNumber = 0;
            if (imple.PriemoneParts.Any())
            {
                sequenceNumber = imple.PriemoneParts.OrderByDescending(t => t.nr).First().nr;
            }

            ViewControls.PartsCreationWizardViews.PartTreeItem lastAuthorItem = null;
            var newCollection = new List<ViewControls.PartsCreationWizardViews.PartTreeItem>();
            // Groups only consecutive entries by AuthorId under a "Top level" wrapper numbered
            // "0". Authors 1, 1, 2, 1 yield three groups (1, 2, 1), not two.
            foreach (var item in _procededItems)
            {
                if (lastAuthorItem == null)
                {
                    lastAuthorItem = new ViewControls.PartsCreationWizardViews.PartTreeItem(string.Format("Top level {0}", item.AuthorId))
                        {
                            AuthorId = item.AuthorId,
                            Authors = new List<ViewControls.PartsCreationWizardViews.Author>()
                        };
                    lastAuthorItem.Items.Add(item);
                    lastAuthorItem.Number = "0";
                }
                else
                {
                    if (lastAuthorItem.AuthorId == item.AuthorId)
                    {
                        lastAuthorItem.Items.Add(item);
                    }
                    else
                    {
                        newCollection.Add(lastAuthorItem);

                        lastAuthorItem = new ViewControls.PartsCreationWizardViews.PartTreeItem(string.Format("Top level {0}", item.AuthorId))
                            {
                                AuthorId = item.AuthorId,
                                Authors = new List<ViewControls.PartsCreationWizardViews.Author>()
                            };
                        lastAuthorItem.Items.Add(item);
                        lastAuthorItem.Number = "0";
                    }
                }
            }
            if (lastAuthorItem != null)
                newCollection.Add(lastAuthorItem);

            // A tree that is not read-only replaces the whole split, so every existing part is
            // marked deleted before the new ones are added.
            if (!treeCollection.First().IsReadOnly)
            {
                foreach (var value in imple.PriemoneParts)
                {
                    value.IsDeleted = true;
                }
            }

            // Each group becomes one part that owns a topic tree built from the wrapper and its
            // entries.
            foreach (var item in newCollection)
            {
                sequenceNumber++;
                var tt = BuildTopictree(item);
                imple.PriemoneParts.Add(new PriemonePart
                    {
                        nr = sequenceNumber,
                        CurrentOwnerRole = "PM",
                        part_title = imple.Title,
                        author_id = item.AuthorId,
                        IsDeleted = false,
                        part_code = Guid.NewGuid(),
                        TopicTree = tt,
                        start_date = DateTime.Now
                    });
            }
            // With an editable root, the implementation gets a fresh tree built from the whole
            // root and titled with the implementation's title.
            if (!treeCollection.First().IsReadOnly)
            {
                var tt = BuildTopictree(treeCollection.FirstOrDefault());
                tt.TopicTitle = imple.Title;
                imple.TopicTree = tt;
            }
            else
            {
                // With a read-only root, the new top-level topics are appended to the existing
                // tree, and nothing is added when the implementation has no tree.
                var tt = BuildTopictree(treeCollection.FirstOrDefault());
                if (imple.TopicTree != null)
                {
                    foreach (var value in tt.TopicTree1)
                    {
                        imple.TopicTree.TopicTree1.Add(value);
                    }
                }
            }
            // Reached only after the implementation has been modified, so a cancel or early return
            // leaves NeedToSave false.
            _needToSave = true;
            Close();
        }

        /// <summary>
        /// Converts a wizard item into a TopicTree, using StaticNumber when it is set and Number
        /// otherwise. Read-only children are dropped at this level only, and TopicChildren copies
        /// deeper levels without filtering.
        /// </summary>
        private TopicTree BuildTopictree(ViewControls.PartsCreationWizardViews.PartTreeItem item)
        {
            var tt = new TopicTree
                {
                    TopicTitle = item.Text,
                    TopicNumber = (item.StaticNumber ?? item.Number),
                    TopicTree1 = TopicChildren(new ObservableCollection<ViewControls.PartsCreationWizardViews.PartTreeItem>(item.Items.Where(t => !t.IsReadOnly).ToList())),
                    GuidID = item.GuidId,
                    AuthorID = item.AuthorId
                };
            return tt;
        }

        /// <summary>
        /// Recursively copies title, number, id and author of every item and its descendants; an
        /// empty collection gives an empty list.
        /// </summary>
        private ICollection<TopicTree> TopicChildren(ObservableCollection<ViewControls.PartsCreationWizardViews.PartTreeItem> items)
        {
            var treeItems = new List<TopicTree>();
            foreach (var t in items)
            {
                treeItems.Add(new TopicTree
                    {
                        TopicTitle = t.Text,
                        TopicNumber = t.Number,
                        TopicTree1 = TopicChildren(t.Items),
                        GuidID = t.GuidId,
                        AuthorID = t.AuthorId
                    });
            }
            return treeItems;
        }

        /// <summary>
        /// Walks the items depth-first, copying them into per-author entries. A child with the same
        /// author as its parent copy is attached under that copy, while an author change closes the
        /// current entry and starts a new one. Example: A (author 1) with children B (author 1) and
        /// C (author 2) yields A' holding B', then C' as a separate entry.
        /// </summary>
        private void ProceedParts(ViewControls.PartsCreationWizardViews.PartTreeItem citem,
                                             ObservableCollection<ViewControls.PartsCreationWizardViews.PartTreeItem> items)
        {
            try
            {
                foreach (var item in items)
                {
                    // With no open entry, the item starts one, and its children are processed
                    // under that copy.
                    if (_currentElement == null)
                    {
                        _currentElement = new ViewControls.PartsCreationWizardViews.PartTreeItem(item.Text) {AuthorId = item.AuthorId, Number = item.Number, GuidId = item.GuidId};
                        if (item.Items.Any())
                        {
                            ProceedParts(_currentElement, item.Items);
                        }
                    }
                    else
                    {
                        // At the top level, each new item closes the open entry. A leaf item is
                        // added right away as its own entry and leaves no entry open.
                        if (citem == null)
                        {
                            _procededItems.Add(_currentElement);
                            _currentElement = new ViewControls.PartsCreationWizardViews.PartTreeItem(item.Text) {AuthorId = item.AuthorId, Number = item.Number, GuidId = item.GuidId};
                            if (item.Items.Any())
                            {
                                ProceedParts(_currentElement, item.Items);
                            }
                            else
                            {
                                _procededItems.Add(_currentElement);
                                _currentElement = null;
                            }
                        }
                        else
                        {
                            // Same author as the parent copy: the child copy goes under the
                            // parent, and recursion continues under that new child.
                            if (citem.AuthorId == item.AuthorId)
                            {
                                var newElement = new ViewControls.PartsCreationWizardViews.PartTreeItem(item.Text) {AuthorId = item.AuthorId, Number = item.Number, GuidId = item.GuidId};
                                citem.Items.Add(newElement);
                                if (item.Items.Any())
                                {
                                    ProceedParts(citem.Items[citem.Items.Count() - 1], item.Items);
                                }
                            }
                            else
                            {
                                // Author change below the top level: the open entry is stored and
                                // the item starts its own entry. Later siblings still compare
                                // against the original parent citem.
                                _procededItems.Add(_currentElement);
                                _currentElement = new ViewControls.PartsCreationWizardViews.PartTreeItem(item.Text) {AuthorId = item.AuthorId, Number = item.Number, GuidId = item.GuidId};
                                if (item.Items.Any())
                                {
                                    ProceedParts(_currentElement, item.Items);
                                }
                                else
                                {
                                    _procededItems.Add(_currentElement);
                                    _currentElement = null;
                                }
                            }
                        }
                    }
                }
                // Only the top-level call stores the last open entry, so nested calls leave it
                // open for their callers.
                if (_currentElement != null && citem == null)
                {
                    _procededItems.Add(_currentElement);
                    _currentElement = null;
                }
            }
            catch (Exception e)
            {
                // Logged and rethrown so createBtn_Click can stop before changing the
                // implementation.
                Log.WriteLog(LogLevel.Error, GetType().FullName + ".ProceedParts()", "Error", e);
                throw;
            }
        }
    }
}
