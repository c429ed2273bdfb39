/*
 * A dialog for adding or editing a topic that is bound as its DataContext, so typed fields change
 * the passed object directly. When adding, the user also picks an entry from the supplied list,
 * and saving copies that entry's number and depth level onto the topic. When editing, the list is
 * locked and only the bound fields change. The caller reads NeedToSave, and for a new topic
 * SelectedNumber, after the window closes.
 */
using BrireVia.Classes;
using SOLVALIN.xDocControl;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BrireVia.Forms
{
    /// <summary>
    /// Interaction logic for AddEditNewTopicPart.xaml
    /// </summary>
    public partial class AddEditNewTopicPart
    {
        private readonly xDocPartTopic _topic;
        private readonly bool _isTopicEdit;
        /// <summary>
        /// Assigned only when a new topic is saved, so it stays unset in edit mode and after
        /// cancel.
        /// </summary>
        public DocumentTopicEditDto SelectedNumber;
        private bool _needToSave;

        public AddEditNewTopicPart(xDocPartTopic topic, IEnumerable<DocumentTopicEditDto> numbers, bool isTopicEdit)
        {
            InitializeComponent();
            this._topic = topic;
            this._isTopicEdit = isTopicEdit;
            numberSelect.ItemsSource = numbers;
            // Preselecting the first entry means saving without touching the list uses that entry.
            numberSelect.SelectedIndex = 0;
            DataContext = _topic;
            titleTxtBox.Focus();
            // Only edit mode disables the list, which keeps an edited topic's number and depth
            // unchanged.
            SetFormByEditState(_isTopicEdit);
        }

        private void SetFormByEditState(bool isTopicEdit)
        {
            if (isTopicEdit)
            {
                numberSelect.IsEnabled = false;
            }
        }

        public bool NeedToSave => this._needToSave;

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!_isTopicEdit)
            {
                this.SelectedNumber = (DocumentTopicEditDto) numberSelect.SelectedItem;
                // An entry whose Hri contains either parenthesis leaves Number untouched, but its
                // depth level is still applied. For example, "1.2" becomes the Number, while "1.2
                // (a)" does not.
                if (!SelectedNumber.Hri.Contains("(") && !SelectedNumber.Hri.Contains(")"))
                {
                    _topic.Number = SelectedNumber.Hri;
                }
                _topic.DepthLevel = SelectedNumber.DepthLevel;
            }

            this._needToSave = true;
            this.Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this._needToSave = false;
            this.Close();
        }
    }
}
