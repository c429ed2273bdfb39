/*
 * Handles several editing tasks for the work view: deleting tagged topic paragraphs, re-tagging
 * embedded images around an upload, keyword and annotation toggles, and the comments pane.
 * PreprocessBeforeUpload runs three steps in a fixed order: it walks the document to fill
 * _preprocImages, UploadPreprocImages turns that into the _postprocImages tag map, and a second
 * walk rewrites image tags from it. These two dictionaries are the shared state and are reset
 * between steps. On the comments side, the filter combos are filled, the comment tree is loaded,
 * and caret moves are mapped to a tree selection through the annotation tag.
 */
using TelvoNex;
using TelvoNex.Xaml.Layers;
using TelvoNex.Helpers.Base;
using Galvetix.Base.Utils;
using Galvetix.Telerik.Extensions;
using Galvetix.Telerik.Extensions.Annotations;
using Galvetix.Telerik.Extensions.DataObjects;
using Galvetix.Telerik.Extensions.Extensions;
using SOLVALIN.xDocControl;
using SYVORA;
using RenraRo.DocumentParser;
using Telerik.Windows.Documents.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using NSVCDAL;
using BrireVia.Forms;
using BrireVia.WpfExtensions;
using Microsoft.Win32;

namespace BrireVia.ViewControls
{
  /// <summary>
  /// Interaction logic for WorkViewControl.xaml
  /// </summary>
  public partial class WorkViewControl : NsUserControlBase, IViewControl
  {
    /// <summary>
    /// Scans only the top-level blocks of each section for the first paragraph tagged "topic_" plus
    /// tag, so nested paragraphs are never matched. If none is found, the method does nothing.
    /// </summary>
    private void DeleteTopicFromDoc(string tag)
    {
      Block fdi = null;

      foreach (var s in radRichTextBox.Document.Sections)
      {
        foreach (var b in s.Blocks)
        {
          var p = b as Paragraph;
          if (p != null)
          {
            var tst = string.Format("topic_{0}", tag);
            if (p.Tag == tst)
            {
              fdi = b;
              break;
            }
          }
        }

        // The inner break leaves only the block loop, so the section loop needs its own break to
        // stop at the first match.
        if (fdi != null)
        {
          break;
        }
      }


      if (fdi != null)
      {
        var dpEnd = new DocumentPosition(radRichTextBox.Document);
        dpEnd.MoveToEndOfDocumentElement(fdi);

        // The selection runs backwards from the end of the found paragraph to the last position of
        // the previous one, so the deleted range also takes the paragraph break joining them.
        var dpStart = new DocumentPosition(dpEnd);
        dpStart.MoveToLastPositionInPreviousParagraph();

        radRichTextBox.Document.Selection.SetSelectionStart(dpEnd);
        radRichTextBox.Document.Selection.AddSelectionEnd(dpStart);
        _documentEditor.Delete(false);
      }
    }

    #region Pre/Post process images

    /// <summary>
    /// Returns true only when the upload step produced at least one tag mapping.
    /// </summary>
    private bool PreprocessBeforeUpload()
    {
      _preprocImages = new Dictionary<string, string>();

      foreach (Section s in radRichTextBox.Document.Sections)
      {
        foreach (Block b in s.Blocks)
        {
          PreprocessBlock(b);
        }
      }

      UploadPreprocImages();
      foreach (Section s in radRichTextBox.Document.Sections)
      {
        foreach (Block b in s.Blocks)
        {
          PostProcessBlock(b);
        }
      }

      // Any must be read before the map is reset, so that the next call starts empty.
      var anyPostProc = _postprocImages.Any();
      _postprocImages = new Dictionary<string, string>();
      return anyPostProc;
    }

    /// <summary>
    /// Images are leaf cases and are not descended into; every other element is searched
    /// recursively through its Children. A tag that ToDto cannot parse is used as the id as it
    /// stands.
    /// </summary>
    private void PreprocessBlock(object o)
    {
      var doc = o as DocumentElement;
      if (doc != null)
      {
        if (doc is ImageInline)
        {
          var i = doc as ImageInline;
          var dto = RadDocumentMediaTagHelper.ToDto(i.Tag);
          var guid = dto != null ? dto.Guid : i.Tag;

          // Only non-blank ids of exactly ten characters are queued, each mapped to a file path in
          // _document.MediaPath. Dictionary.Add throws if the same id appears twice.
          if (!string.IsNullOrWhiteSpace(guid) && guid.Length == 10)
            _preprocImages.Add(guid, _document.MediaPath + "\\" + guid + "." + GetImageExtension(i));
        }
        else if (doc is FloatingImageBlock)
        {
          var i = (doc as FloatingImageBlock);
          // Floating images with no inner ImageInline are skipped, because the file extension is
          // read from that inline.
          if (i.ImageInline != null)
          {
            var dto = RadDocumentMediaTagHelper.ToDto(i.Tag);
            var guid = dto != null ? dto.Guid : i.Tag;

            if (!string.IsNullOrWhiteSpace(guid) && guid.Length == 10)
              _preprocImages.Add(guid, _document.MediaPath + "\\" + guid + "." + GetImageExtension(i.ImageInline));
          }
        }
        else if (doc.Children.Any())
        {
          foreach (var c in doc.Children)
          {
            PreprocessBlock(c);
          }
        }
      }
    }

    /// <summary>
    /// If nothing was queued, no dialog is shown and _postprocImages stays empty. In either case
    /// _preprocImages is cleared at the end.
    /// </summary>
    private void UploadPreprocImages()
    {
      var ctx = new SmartDbContext();
      _postprocImages = new Dictionary<string, string>();

      var imagesToUpload = _preprocImages.Select(img => new UploadFileData
      {
        MediaType = "i",
        PartId = _document.PartId,
        FileToUploadPath = img.Value,
        FileName = Path.GetFileName(img.Value)
      }).ToList();

      if (imagesToUpload.Any())
      {
        var frm = new MediaUploadForm(imagesToUpload) { ShowActivated = true };
        // ShowDialog is modal, so the database lookups below run only after the upload form
        // closes.
        frm.ShowDialog();

        foreach (var img in _preprocImages)
        {
          var newGuid = "";
          var fileName = Path.GetFileName(img.Value);
          // Patikrinti ar fotkes failas egzistuoja DB
          var exInDb = ctx.PartsMedias.Where(pm => pm.PartID == _document.PartId && pm.FileName == fileName).Select(pm => new { pm.GUID }).FirstOrDefault();
          if (exInDb != null)
          {
            newGuid = exInDb.GUID.ToString();
          }

          var oldTag = new RadDocumentMediaTagHelper(img.Key);
          var newTag = new RadDocumentMediaTagHelper(newGuid);

          // Keys are the full helper strings built from the 10-character id, matching how
          // ImageInline and FloatingImageBlock tags are compared in PostProcessBlock. If no
          // database row is found, the value is blank, so the tag is cleared there.
          _postprocImages.Add(oldTag.ToString(), newGuid == "" ? "" : newTag.ToString());

          try
          {
            // The local file is deleted whether or not a row was found. Failures are logged and
            // not rethrown, so one locked file does not stop the rest of the loop.
            if (File.Exists(img.Value)) File.Delete(img.Value);
          }
          catch (Exception ex)
          {
            Log.WriteLog(LogLevel.Error, "WorkViewControl.UploadPreprocImages()", ex.Message);
          }
        }
      }

      _preprocImages = new Dictionary<string, string>();
    }

    /// <summary>
    /// Compares each image's Tag exactly as stored against the map keys. Tags missing from the map
    /// are left unchanged, and a blank mapped value clears the tag.
    /// </summary>
    private void PostProcessBlock(object o)
    {
      var doc = o as DocumentElement;
      if (doc != null)
      {
        if (doc is ImageInline)
        {
          var i = doc as ImageInline;
          var imgTag = i.Tag;

          if (!string.IsNullOrWhiteSpace(imgTag))
          {
            if (_postprocImages.ContainsKey(imgTag))
            {
              if (!string.IsNullOrWhiteSpace(_postprocImages[imgTag]))
              {
                (doc as ImageInline).Tag = _postprocImages[imgTag];
              }
              else
              {
                (doc as ImageInline).Tag = "";
              }
            }
          }
        }
        else if (doc is FloatingImageBlock)
        {
          var i = (doc as FloatingImageBlock);
          var imgTag = i.Tag;

          if (!string.IsNullOrWhiteSpace(imgTag))
          {
            if (_postprocImages.ContainsKey(imgTag))
            {
              if (!string.IsNullOrWhiteSpace(_postprocImages[imgTag]))
              {
                (doc as FloatingImageBlock).Tag = _postprocImages[imgTag];
                (doc as FloatingImageBlock).ImageInline.Tag = _postprocImages[imgTag];
              }
              else
              {
                (doc as FloatingImageBlock).Tag = "";
                (doc as FloatingImageBlock).ImageInline.Tag = "";
              }
            }
          }
        }
        else if (doc.Children.Any())
        {
          foreach (var c in doc.Children)
          {
            PostProcessBlock(c);
          }
        }
      }
    }

    #endregion PreprocessImages

    /// <summary>
    /// Both layers are flipped together, so they stay in step only if they started equal.
    /// RecreateUi applies the change.
    /// </summary>
    private void showAnnotationsBtn_Click(object sender, RoutedEventArgs e)
    {
      _customLayersBuilder.KeywordAnotationLayer = !_customLayersBuilder.KeywordAnotationLayer;
      _customLayersBuilder.CommentAnotationLayer = !_customLayersBuilder.CommentAnotationLayer;
      RecreateUi();
    }

    private void showBadImagesBtn_Click(object sender, RoutedEventArgs e)
    {
      _customLayersBuilder.BadImagesLayer = !_customLayersBuilder.BadImagesLayer;
      RecreateUi();
    }

    private void keywordAddBtn_Click(object sender, RoutedEventArgs e)
    {
      // Every new keyword gets a fresh GUID string as its tag.
      _documentEditor.InsertNsKeyword(Guid.NewGuid().ToString());
    }

    /// <summary>
    /// Deletes every keyword range that contains the caret's inline, not just the innermost one.
    /// </summary>
    private void keywordDelBtn_Click(object sender, RoutedEventArgs e)
    {
      var p = new DocumentPosition(radRichTextBox.Document.CaretPosition);
      var keyworAnnotations = radRichTextBox.Document.GetContainingAnnotationRanges<KeywordAnnotationRangeStart>(p.GetCurrentInline(), false);
      // Undo history is switched off around the deletions so they are not recorded as undo steps,
      // then switched back on.
      _documentEditor.Document.History.IsEnabled = false;

      foreach (var item in keyworAnnotations)
      {
        _documentEditor.DeleteAnnotation<KeywordAnnotationRangeStart>(item.Tag);
      }
      _documentEditor.Document.History.IsEnabled = true;
    }

    /// <summary>
    /// Each combo starts with a "Visi" entry, keyed 0 for authors and "0" for roles, and that entry
    /// is selected. Authors are the document users de-duplicated by Id and sorted by name. Roles
    /// exclude code "PU" and are sorted by TitleLT.
    /// </summary>
    void InitCommentsTab()
    {
      var ctx = new SmartDbContext();
      authorsComboBox.Items.Clear();
      rolesComboBox.Items.Clear();

      var autorsList = new List<KeyValuePair<int, string>>();
      autorsList.Add(new KeyValuePair<int, string>(0, "Visi"));

      var rolesList = new List<KeyValuePair<string, string>>();
      rolesList.Add(new KeyValuePair<string, string>("0", "Visi"));

      var usrList = _document.Users.DistinctBy(p => p.Id).OrderBy(p => p.Name);
      var rolesQ = ctx.OwnerRoles.Where(p => p.Code != "PU").OrderBy(p => p.TitleLT);

      foreach (var usr in usrList)
      {
        autorsList.Add(new KeyValuePair<int, string>(usr.Id, usr.Name));
      }

      foreach (var role in rolesQ)
      {
        rolesList.Add(new KeyValuePair<string, string>(role.Code, role.TitleLT));
      }

      authorsComboBox.ItemsSource = autorsList;
      rolesComboBox.ItemsSource = rolesList;

      authorsComboBox.SelectedIndex = 0;
      rolesComboBox.SelectedIndex = 0;

      _tempComentsList = new List<xDocComment>();

      // The tree is bound here only when a fresh collection is created; an existing collection
      // keeps whatever binding it has.
      if (_document.PartsComments == null)
      {
        _document.PartsComments = new ObservableCollection<xDocComment>();
        commentTreeView.ItemsSource = _document.PartsComments;
      }

      SetComments(_document.PartsComments);
    }

    /// <summary>
    /// Always returns true, including for null input. Comments from non-local documents are reset
    /// to Unchanged, with their whole subtree, before being added to the tree; comments from local
    /// files keep their state.
    /// </summary>
    private bool SetComments(IEnumerable<xDocComment> comments)
    {
      if (comments == null) return true;

      foreach (var c in comments)
      {
        if (!_document.IsLocalFile)
          SetCommentsStateToUnchanged(c);
        AddCommentToTree(c, true);
      }

      return true;
    }

    private void SetCommentsStateToUnchanged(xDocComment xDocCmnt)
    {
      xDocCmnt.State = CommentState.Unchanged;
      foreach (var cmnt in xDocCmnt.ChildComment)
      {
        SetCommentsStateToUnchanged(cmnt);
      }
    }

    /// <summary>
    /// The comment id is taken from the end marker's tag by dropping its first segment and last two
    /// segments. For example, "a-b-c-d-e-f" gives "b-c-d". Tags with three or fewer segments are
    /// ignored.
    /// </summary>
    void WorkWithCommentsOnCarretPositionChange()
    {
      var p = radRichTextBox.Document.CaretPosition.GetCurrentInline();

      if (radRichTextBox.Document.IsInAnnotationRange<CommentAnnotationRangeStart>(p, true))
      {
        var commentAnnotation = radRichTextBox.Document.GetContainingAnnotationRanges<CommentAnnotationRangeStart>(p, false).FirstOrDefault();
        if (commentAnnotation == null || commentAnnotation.End == null || commentAnnotation.End.Start == null || commentAnnotation.End.Start.Tag.IsNullOrEmpty()) return;
        var tag = commentAnnotation.End.Start.Tag;
        var parts = tag.Split('-').ToList();
        if (parts.Count <= 3) return;
        parts.RemoveAt(0);
        parts.RemoveLast();
        parts.RemoveLast();
        tag = string.Join("-", parts);

        xDocComment foundComment = GetDocumentCommentByTag(_document.PartsComments, tag);


        // Selecting and expanding the matched comment makes the comment tree follow the caret.
        if (foundComment == null) return;
        foundComment.IsSelected = true;
        foundComment.IsExpanded = true;
      }
    }

    /// <summary>
    /// Depth-first search: a comment's own Guid is checked before its children, and the first match
    /// in collection order is returned, or null if there is none.
    /// </summary>
    xDocComment GetDocumentCommentByTag(IEnumerable<xDocComment> comments, string tag)
    {
      xDocComment res;
      foreach (var comment in comments)
      {
        res = null;
        if (comment.Guid == tag) res = comment;
        if (res == null && comment.ChildComment.Any()) res = GetDocumentCommentByTag(comment.ChildComment, tag);
        if (res != null) return res;
      }

      return null;
    }

    /// <summary>
    /// Column 0 of layoutGrid is the one toggled; the comments button below toggles column 2 the
    /// same way.
    /// </summary>
    void contentBtn_Click(object sender, RoutedEventArgs e)
    {
      var vis = ((ColumnDefinitionExtended)(object)layoutGrid.ColumnDefinitions[0]).Visible;
      ((ColumnDefinitionExtended)(object)layoutGrid.ColumnDefinitions[0]).Visible = !vis;
    }

    void commentsBtn_Click(object sender, RoutedEventArgs e)
    {
      var vis = ((ColumnDefinitionExtended)(object)layoutGrid.ColumnDefinitions[2]).Visible;
      ((ColumnDefinitionExtended)(object)layoutGrid.ColumnDefinitions[2]).Visible = !vis;
    }

    /// <summary>
    /// Steps to the previous top-level comment; for example, a selection at index 3 moves to index
    /// 2. If nothing is selected, the first comment is chosen. If the first is already selected,
    /// nothing happens. If only a child comment is selected, no top-level comment is found and the
    /// first is chosen.
    /// </summary>
    void commentPreviousBtn_Click(object sender, RoutedEventArgs e)
    {
      if (commentTreeView.SelectedItem == null && _document.PartsComments != null && _document.PartsComments.Any())
      {
        _document.PartsComments.First().IsSelected = true;
        CommentTreeItemClick(_document.PartsComments.First(), true);
      }
      else if (_document.PartsComments != null && _document.PartsComments.Any() && !_document.PartsComments.First().IsSelected)
      {
        var selCmnt = _document.PartsComments.FirstOrDefault(p => p.IsSelected);
        if (selCmnt != null)
        {
          var index = _document.PartsComments.IndexOf(selCmnt);
          if (index >= 1)
          {
            _document.PartsComments[index - 1].IsSelected = true;
            CommentTreeItemClick(_document.PartsComments[index - 1], true);
          }
          else
          {
            _document.PartsComments.First().IsSelected = true;
            CommentTreeItemClick(_document.PartsComments.First(), true);
          }
        }
        else
        {
          _document.PartsComments.First().IsSelected = true;
          CommentTreeItemClick(_document.PartsComments.First(), true);
        }
      }
    }
  }
}
