using SOLVALIN.xDocControl;
using System.Windows;

namespace BrireVia.Forms
{
    /// <summary>
    /// Interaction logic for AddEditComment.xaml. The comment is changed only on save, which then
    /// hands it back through SaveComment; cancel leaves it as it was.
    /// </summary>
    public partial class AddEditComment
    {
        public delegate void CommentReturn(xDocComment comment);

        public event CommentReturn SaveComment;

        private xDocComment _comment;

        public AddEditComment()
        {
            InitializeComponent();
            commentTxtBox.Focus();
        }

        public xDocComment Comment
        {
            get { return _comment; }
            set
            {
                _comment = value;
                commentedTextBlock.Text = value.CommentedText;
                commentTxtBox.Text = value.Text;
                needPmAdviceCheckBox.IsChecked = value.NeedPmAdvice;
            }
        }

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            _comment.Text = commentTxtBox.Text;
            _comment.NeedPmAdvice = needPmAdviceCheckBox.IsChecked == true;
            SaveComment?.Invoke(_comment);
            Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
