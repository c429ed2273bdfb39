/*
 * Handles the comment panel of the work view, which is a tree of comments anchored to annotation
 * ranges in a rich text document. Button handlers build or pick a comment and open the
 * AddEditComment dialog, whose SaveComment callback inserts an annotation anchor when needed and
 * places the comment in the tree. Each change is mirrored into the flat _tempComentsList by Guid,
 * and that list is used to find parent chains. Filter controls grey out non-matching comments in
 * place rather than removing them. The same partial class also handles dropped image files and
 * upload data.
 */
using Galvetix.Telerik.Extensions.Annotations;
using Galvetix.Telerik.Extensions.Extensions;
using SOLVALIN.xDocControl;
using TelvoNex;
using TelvoNex.Helpers;
using TelvoNex.Helpers.Base;
using TelvoNex.SystemInfo;
using BrireVia.Forms;
using Newtonsoft.Json;
using RenraRo.DocumentParser;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace BrireVia.ViewControls
{
    /// <summary>Interaction logic for WorkViewControl.xaml</summary>
    public partial class WorkViewControl : NsUserControlBase, IViewControl
    {
        private void commentNextBtn_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the first top-level comment is picked. Only the top-level
            // PartsComments list is searched for the current selection, so a selected reply is not
            // found there and the selection falls back to the first comment.
            if (this.commentTreeView.SelectedItem == null && _document.PartsComments != null && Enumerable.Any<xDocComment>(_document.PartsComments))
            {
                Enumerable.First<xDocComment>(_document.PartsComments).IsSelected = true;
                this.CommentTreeItemClick(Enumerable.First<xDocComment>(_document.PartsComments), true);
            }
            else if (_document.PartsComments != null && Enumerable.Any<xDocComment>(_document.PartsComments))
            {
                xDocComment xDocComment =
                    Enumerable.FirstOrDefault<xDocComment>(_document.PartsComments, p => p.IsSelected);
                if (xDocComment != null)
                {
                    int index = _document.PartsComments.IndexOf(xDocComment);
                    // With three comments and index 1 selected, this moves to index 2. With index
                    // 2 selected, the else branch reselects the last comment, so the button stops
                    // at the end instead of wrapping.
                    if (index < _document.PartsComments.Count - 1)
                    {
                        _document.PartsComments[index + 1].IsSelected = true;
                        this.CommentTreeItemClick(_document.PartsComments[index + 1], true);
                    }
                    else
                    {
                        Enumerable.Last<xDocComment>(_document.PartsComments).IsSelected = true;
                        this.CommentTreeItemClick(Enumerable.Last<xDocComment>(_document.PartsComments), true);
                    }
                }
                else
                {
                    Enumerable.First<xDocComment>(_document.PartsComments).IsSelected = true;
                    this.CommentTreeItemClick(Enumerable.First<xDocComment>(_document.PartsComments), true);
                }
            }
        }

        private void authorsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.FindInControl();
        }

        private void rolesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.FindInControl();
        }

        private void projManDesCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            this.FindInControl();
        }

        private void probSolvCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            this.FindInControl();
        }

        private void FindInControl()
        {
            // An empty tree has nothing to mark, so the filter work is skipped.
            if (this.commentTreeView.Items.Count == 0)
            {
                return;
            }

            // Zero and the empty string are the "no filter" values that CheckRecursive tests for.
            int num1 = 0;
            string str = "";
            bool? isChecked1 = this.probSolvCheckBox.IsChecked;
            bool closed = isChecked1.GetValueOrDefault();
            bool? isChecked2 = this.projManDesCheckBox.IsChecked;
            bool needManager = isChecked2.GetValueOrDefault();
            // Index 0 of both combo boxes is treated as the no-filter entry, which is why only
            // indices above 0 are read.
            if (this.authorsComboBox.SelectedIndex > 0)
            {
                KeyValuePair<int, string> selectedItem = (KeyValuePair<int, string>)this.authorsComboBox.SelectedItem;
                num1 = selectedItem.Key;
            }
            if (this.rolesComboBox.SelectedIndex > 0)
            {
                KeyValuePair<string, string> selectedItem = (KeyValuePair<string, string>)this.rolesComboBox.SelectedItem;
                str = selectedItem.Key;
            }
            // Only root items are iterated here because CheckRecursive walks each root's replies
            // itself.
            foreach (xDocComment comment in this.commentTreeView.Items)
            {
                this.CheckRecursive(comment, num1, str, closed, needManager);
            }
        }

        /// <summary>
        /// Combines all active filters with AND and writes the result to IsSoftEnabled, which keeps
        /// the tree's structure intact. Each child is judged on its own, so a matching reply stays
        /// enabled under a parent that does not match. For example, with authorId 5, a comment by
        /// author 7 is inactive even if it is PmResolved.
        /// </summary>
        private void CheckRecursive(xDocComment tr, int authorId, string roleId, bool closed, bool needManager)
        {
            bool active = true;
            xDocComment xDocComment = tr;
            
            if (authorId != 0)
            {
                if (xDocComment.Author.Id != authorId)
                    active = false;
            }
            if (roleId != "")
            {
                if (active && xDocComment.Author.RoleId != roleId)
                    active = false;
            }
            // A checked box narrows the result, and an unchecked one adds no condition.
            if (closed)
            {
                active = active && xDocComment.PmResolved;
            }
            if (needManager)
            {
                active = active && xDocComment.NeedPmAdvice;
            }

            tr.IsSoftEnabled = active;

            foreach (xDocComment child in tr.ChildComment)
            {
                this.CheckRecursive(child, authorId, roleId, closed, needManager);
            }
        }

        private void commentAddBtn_Click(object sender, RoutedEventArgs e)
        {
            // The new comment takes the current _commentUsedId, and the counter then drops by one,
            // so consecutive adds get distinct ids. The counter has already moved even if the
            // dialog is cancelled or saved with blank text.
            xDocComment comment = new xDocComment()
            {
                Id = this._commentUsedId,
                State = CommentState.New,
                Author = _document.User,
                CommentedText = this.radRichTextBox.Document.Selection.GetSelectedText() ?? "",
                NeedPmAdvice = false,
                PmResolved = false,
                Guid = Guid.NewGuid().ToString(),
                Date = new DateTime?(DateTime.Now)
            };
            --this._commentUsedId;
            AddEditComment addEditComment = new AddEditComment()
            {
                Comment = comment
            };
            // The dialog reports its result through this callback, and saving happens only there.
            addEditComment.SaveComment += new AddEditComment.CommentReturn(this.SaveComment);
            addEditComment.ShowDialog();
        }

        private void commentRespondBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.commentTreeView.SelectedItem == null)
                return;
            xDocComment xDocComment = (xDocComment)this.commentTreeView.SelectedItem;
            // A reply links to its parent by ParentGuid and copies the parent's AnnotationId.
            // Because the id is not empty, SaveCommentToRadDocument inserts no new anchor, and the
            // reply shares the parent's annotation range.
            xDocComment comment = new xDocComment()
            {
                Id = this._commentUsedId,
                ParentGuid = xDocComment.Guid,
                AnnotationId = xDocComment.AnnotationId,
                State = CommentState.New,
                Author = this._document.User,
                CommentedText = xDocComment.Comment,
                Date = new DateTime?(DateTime.Now),
                NeedPmAdvice = false,
                PmResolved = false
            };
            --this._commentUsedId;
            comment.Guid = Guid.NewGuid().ToString();
            AddEditComment addEditComment = new AddEditComment()
            {
                Comment = comment
            };
            addEditComment.SaveComment += new AddEditComment.CommentReturn(this.SaveComment);
            addEditComment.ShowDialog();
        }

        private void commentEditBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.commentTreeView.SelectedItem == null)
                return;
            xDocComment com = (xDocComment)this.commentTreeView.SelectedItem;
            // Only the author of a comment may edit it. Otherwise a warning is shown and nothing
            // changes.
            if (com.Author.Id != NsUserInfo.Id)
            {
                MessageBox.Show("Negalima redaguoti svetimo komentaro", "Klaida", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                // A comment that is still New stays New. Only ones already in another state are
                // marked Edited.
                if (com.State != CommentState.New)
                    com.State = CommentState.Edited;
                // The dialog gets the same object that is in the tree, so edits apply in place.
                // AddCommentToTree then finds it by Guid and does not add it again.
                AddEditComment addEditComment = new AddEditComment()
                {
                    Comment = com
                };
                addEditComment.SaveComment += new AddEditComment.CommentReturn(this.SaveComment);
                addEditComment.ShowDialog();
            }
        }

        private void commentDeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.commentTreeView.SelectedItem == null)
                return;
            xDocComment xDocComment = (xDocComment)this.commentTreeView.SelectedItem;
            // Deleting needs two conditions: the current user must be the author, and the comment
            // must have no replies. Either failure shows a warning and leaves everything as it
            // was.
            if (xDocComment.Author.Id != NsUserInfo.Id)
            {
                MessageBox.Show("Negalima trinti svetimo komentaro", "Klaida", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (((xDocComment)this.commentTreeView.SelectedItem).ChildComment.Any<xDocComment>())
            {
                MessageBox.Show("Negalima trinti komentaro su atsakymais", "Klaida", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                // Order matters here. The state is set to Deleted first so that AddCommentToTree
                // takes its removal branch and records the Deleted state in the temp list, and
                // only then is the document annotation removed.
                xDocComment.State = CommentState.Deleted;
                this.AddCommentToTree(xDocComment, true);
                this.DeleteCommentFromRadDocument(xDocComment);
            }
        }

        private void SaveComment(xDocComment nCom)
        {
            // Blank or whitespace text discards the dialog result, so nothing reaches the document
            // or the tree.
            if (string.IsNullOrWhiteSpace(nCom.Text))
                return;
            nCom = this.SaveCommentToRadDocument(nCom);
            this.AddCommentToTree(nCom, true);
        }

        private xDocComment SaveCommentToRadDocument(xDocComment nCom)
        {
            // An anchor is inserted only for comments without an AnnotationId, which means new
            // top-level comments. For Guid "abc" and author id 42 the name becomes "Z-abc-U-42".
            // With no author it ends in "-U-0".
            if (string.IsNullOrEmpty(nCom.AnnotationId))
            {
                nCom.AnnotationId = "Z-" + nCom.Guid + "-U-" + (nCom.Author != null ? nCom.Author.Id.ToString(CultureInfo.InvariantCulture) : "0");
                this._documentEditor.InsertNsComment(nCom.AnnotationId);
            }
            return nCom;
        }

        private void DeleteCommentFromRadDocument(xDocComment delComm)
        {
            // Replies share their parent's annotation, so deleting one leaves the range in the
            // document.
            if (delComm == null || !string.IsNullOrEmpty(delComm.ParentGuid))
                return;
            // History is switched off around the deletion so that the removal is not recorded in
            // the document's undo history.
            this._documentEditor.Document.History.IsEnabled = false;
            this._documentEditor.DeleteAnnotation<CommentAnnotationRangeStart>(delComm.AnnotationId);
            this._documentEditor.Document.History.IsEnabled = true;
        }

        /// <summary>
        /// Deleted comments are taken out of the tree but stay in the temp list with their Deleted
        /// state. Other comments are added only if their Guid is not already in the tree, either
        /// under the parent named by ParentGuid or as a new root. When updateTemp is true, the
        /// comment and all its replies are written to the temp list.
        /// </summary>
        private void AddCommentToTree(xDocComment c, bool updateTemp)
        {
            if (c.State == CommentState.Deleted)
            {
                this.RemoveCommentInDocument(c);
                if (updateTemp)
                    this.UpdateTempCommentList(c);
            }
            else
            {
                xDocComment commentFromTree = this.GetCommentFromTree(c);
                if (commentFromTree == null)
                {
                    if (!string.IsNullOrEmpty(c.ParentGuid))
                    {
                        this.AddCommentToParent(c);
                    }
                    else
                    {
                        this._document.PartsComments.Add(c);
                    }
                }
                if (updateTemp)
                    this.UpdateTempCommentList(c);
            }
        }

        /// <summary>Metodas fizinėje struktūroje suranda tą patį komentarą. Negudžiatam su globaliais kintamaisiais!</summary>
        private xDocComment GetCommentFromTree(xDocComment comm)
        {
            // Searches the roots first and then each root's reply subtree depth-first, returning
            // the first Guid match or null.
            if (this._document.PartsComments == null)
                return null;
            foreach (xDocComment comment in this._document.PartsComments)
            {
                if (comment.Guid == comm.Guid)
                {
                    return comment;
                }
                xDocComment commentChildInDocument = this.GetCommentChildInDocument(comment, comm);
                if (commentChildInDocument != null)
                    return commentChildInDocument;
            }
            return null;
        }

        /// <summary>METodas fizineje strukturoje susrasti ir pakeist komentara. Rekursija</summary>
        private xDocComment GetCommentChildInDocument(xDocComment comment, xDocComment comm)
        {
            if (comment.ChildComment != null && comment.ChildComment.Any<xDocComment>())
            {
                foreach (xDocComment comment1 in comment.ChildComment)
                {
                    if (comment1.Guid == comm.Guid)
                    {
                        return comment1;
                    }
                    xDocComment commentChildInDocument = this.GetCommentChildInDocument(comment1, comm);
                    if (commentChildInDocument != null)
                        return commentChildInDocument;
                }
            }
            return null;
        }

        /// <summary>Metodas fizinėje strukturoje suranda replace komentara ir ištrina. Negudžiatam su globaliais kintamaisiais!</summary>
        private void RemoveCommentInDocument(xDocComment deleteComm)
        {
            // The loop breaks right after a removal, so the collection is not enumerated again
            // after it has changed.
            foreach (xDocComment comment in this._document.PartsComments)
            {
                if (comment.Guid == deleteComm.Guid)
                {
                    this._document.PartsComments.Remove(comment);
                    break;
                }
                if (this.RemoveCommentChildInDocument(comment, deleteComm))
                    break;
            }
        }

        /// <summary>Metodas fizineje strukturoje suranda replace komentara ir ištrina. Rekursija</summary>
        private bool RemoveCommentChildInDocument(xDocComment comment, xDocComment deleteComm)
        {
            if (comment.ChildComment != null && comment.ChildComment.Any<xDocComment>())
            {
                foreach (xDocComment comment1 in comment.ChildComment)
                {
                    if (comment1.Guid == deleteComm.Guid)
                    {
                        comment.ChildComment.Remove(deleteComm);
                        return true;
                    }
                    if (this.RemoveCommentChildInDocument(comment1, deleteComm))
                        return true;
                }
            }
            return false;
        }

        /// <summary>Metodas fizinėje strukturoje suranda parent komentara ir prideda replace. Negudžiatam su globaliais kintamaisiais!</summary>
        private void AddCommentToParent(xDocComment comm)
        {
            // If no comment carries the ParentGuid, the reply is silently not added anywhere.
            foreach (xDocComment comment in this._document.PartsComments)
            {
                if (comment.Guid == comm.ParentGuid)
                {
                    comment.ChildComment.Add(comm);
                    break;
                }
                if (this.AddCommentToChildInDocument(comment, comm))
                    break;
            }
        }

        /// <summary>Metodas fizineje strukturoje suranda paten komentara ir prideda replace. Rekursija</summary>
        private bool AddCommentToChildInDocument(xDocComment comment, xDocComment comm)
        {
            if (comment.ChildComment != null && comment.ChildComment.Any<xDocComment>())
            {
                foreach (xDocComment comment1 in comment.ChildComment)
                {
                    if (comment1.Guid == comm.ParentGuid)
                    {
                        comment1.ChildComment.Add(comm);
                        return true;
                    }
                    if (this.AddCommentToChildInDocument(comment1, comm))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replies are included recursively, so a parent saved with its subtree refreshes every
        /// descendant entry.
        /// </summary>
        private void UpdateTempCommentList(xDocComment com)
        {
            this.UpdateTempCommentListInternal(com);
            foreach (xDocComment com1 in com.ChildComment)
                this.UpdateTempCommentList(com1);
        }

        private void UpdateTempCommentListInternal(xDocComment com)
        {
            // A match by Guid is replaced with the new object and moved to the end of the list. A
            // comment not found by Guid is appended.
            xDocComment xDocComment = this._tempComentsList.Find(p => p.Guid == com.Guid);
            if (xDocComment != null)
            {
                this._tempComentsList.Remove(xDocComment);
                this._tempComentsList.Add(com);
            }
            else
                this._tempComentsList.Add(com);
        }

        private void CommentTree_MouseUp(object sender, MouseButtonEventArgs e)
        {
            xDocComment c = commentTreeView.SelectedItem as xDocComment;

            if (c == null)
                return;

            // The buttons are enabled here because a click is a user selection. The load-time jump
            // passes false.
            this.CommentTreeItemClick(c, true);
        }

        private void OnDocumentLoadedFocusComment(object sender, RoutedEventArgs e)
        {
            // Loaded fires again each time the tab is shown, so the jump unsubscribes itself and
            // runs once, for the open.
            this.radRichTextBox.Loaded -= this.OnDocumentLoadedFocusComment;
            // First the chain from the target comment up to its root is recorded in the backlog,
            // keyed by depth. The backlog is then reordered by depth from highest to lowest, and
            // the tree is expanded from the roots down along that chain.
            this.FindCommentInTree(this._commentToJumpTo, 0);
            this._commentTreeExpandBackLog = this._commentTreeExpandBackLog
                .OrderByDescending(p => p.Key)
                .ToDictionary(p => p.Key, v => v.Value);
            this.ExpandCommentTree(this._document.PartsComments, 0);
            this.CommentTreeItemClick(this._commentToJumpTo, false);
            // The target is selected after the expansion so that its tree item is reachable once
            // its ancestors are open.
            this._commentToJumpTo.IsSelected = true;
        }

        private void CommentTreeItemClick(xDocComment selectedComment, bool enableBnts)
        {
            this.CommentSelect(selectedComment);
            // The text box gets focus so that the annotation selection made in CommentSelect is
            // shown.
            this.radRichTextBox.Focus();
            if (this._isReadOnly)
                return;
            this.commentAddBtn.IsEnabled = enableBnts;
            this.commentRespondBtn.IsEnabled = enableBnts;
            // When the control is not read-only, Edit stays enabled whatever enableBnts is. The
            // other three buttons follow the flag.
            this.commentEditBtn.IsEnabled = true;
            this.commentDeleteBtn.IsEnabled = enableBnts;
        }

        /// <summary>METodas, kuris KOmentaru medy suranda komentara parentus</summary>
        private void FindCommentInTree(xDocComment selectedComment, int depth = 0)
        {
            if (this._tempComentsList == null)
                return;
            // Depth 0 is the starting comment, depth 1 its parent, and so on.
            if (!this._commentTreeExpandBackLog.Contains(new KeyValuePair<int, string>(depth, selectedComment.Guid)))
                this._commentTreeExpandBackLog.Add(depth, selectedComment.Guid);
            if (selectedComment.ParentGuid != null)
            {
                // The parent is looked up in the flat temp list, so replies at any depth can be
                // found. Deleted entries and Guids already in the backlog are skipped, which stops
                // the walk from revisiting a comment.
                foreach (xDocComment xDocComment in this._tempComentsList.Where(p => p.State != CommentState.Deleted && !this._commentTreeExpandBackLog.ContainsValue(p.Guid)))
                {
                    if (string.Equals(selectedComment.ParentGuid, xDocComment.Guid))
                    {
                        this.FindCommentInTree(xDocComment, depth + 1);
                        break;
                    }
                }
            }
        }

        private void ExpandCommentTree(ObservableCollection<xDocComment> comments, int depth = 0)
        {
            if (comments == null)
                return;
            // At each level, the first non-deleted comment whose Guid is in the backlog is the
            // next link of the chain.
            xDocComment xDocComment = comments.FirstOrDefault(p =>
            {
                if (p.State != CommentState.Deleted)
                    return this._commentTreeExpandBackLog.ContainsValue(p.Guid);
                return false;
            });
            if (xDocComment == null)
                return;
            // A comment with replies is expanded and the search continues one level down. The
            // first link without replies is selected as the end of the chain.
            if (xDocComment.ChildComment.Any<xDocComment>())
            {
                xDocComment.IsExpanded = true;
                this.ExpandCommentTree(xDocComment.ChildComment, 0);
            }
            else
                xDocComment.IsSelected = true;
        }

        private void CommentSelect(xDocComment com)
        {
            // If no annotation carries the comment's AnnotationId, the document selection is left
            // untouched.
            CommentAnnotationRangeStart annotationByName = this.radRichTextBox.Document.GetAnnotationByName<CommentAnnotationRangeStart>(com.AnnotationId);
            if (annotationByName == null)
                return;
            // The old selection is cleared before the caret moves to the annotation and its whole
            // range is selected.
            this.radRichTextBox.Document.Selection.Clear();
            this.radRichTextBox.Document.GoToAnnotation<CommentAnnotationRangeStart>(annotationByName);
            this.radRichTextBox.Document.Selection.SelectAnnotationRange(annotationByName);
        }

        private void WorkViewControl2_OnDragEnter(object sender, DragEventArgs e)
        {
            // This only sets the drag cursor effect. The files are handled in
            // radRichTextBox_OnDrop.
            e.Effects = DragDropEffects.Move;
        }

        private void radRichTextBox_OnDrop(object sender, DragEventArgs e)
        {
            // Drops that are not file lists yield null and are ignored.
            string[] data = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (data == null)
                return;

            foreach (string file in data)
            {
                // Each file is opened for reading and disposed after its check or insert. Files
                // that fail the image check are skipped without a message.
                using (Stream stream = File.OpenRead(file))
                {
                    if (FileHelpers.IsValidImage(stream))
                    {
                        // The file extension is passed along with the stream, for example ".png"
                        // for "a.png".
                        this.radRichTextBox.InsertImage(stream, Path.GetExtension(file));
                    }
                }
            }
        }

        private void ResetSavingLabel() => this.UpdateSavingLabel("");

        /// <summary>
        /// Only the pair's Value is used, as the local path, and the file name is taken from it, so
        /// "images/a.png" gives "a.png". The Key is ignored.
        /// </summary>
        private UploadFileData CreateImageUploadData(KeyValuePair<string, string> img) => new UploadFileData()
        {
            MediaType = "i",
            PartId = this._document.PartId,
            FileToUploadPath = img.Value,
            FileName = Path.GetFileName(img.Value)
        };

        /// <summary>
        /// This static selector reads the user's Id.
        /// </summary>
        private static int GetUserId(xDocUser p) => p.Id;

        /// <summary>
        /// This static selector reads the user's Name.
        /// </summary>
        private static string GetUserName(xDocUser p) => p.Name;
    }
}
