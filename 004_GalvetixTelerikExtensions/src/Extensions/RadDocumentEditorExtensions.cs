/*
 * Extension methods on RadDocumentEditor that build and remove tagged structures in a Telerik
 * rich-text document. The topic inserts write three paragraphs and then two empty "edit_"
 * paragraphs. The three are an empty one holding a read-only range start, a heading paragraph with
 * the numbered title, and one holding the paired range end. The delete methods, ClearTrackChanges
 * and the comment insert set RespectReadOnlyRanges to false and wrap their work in
 * Document.BeginUpdate/EndUpdate, then set the flag back to true, so protected content can be
 * changed. The keyword and comment inserts first remove the range found by GetAnnotationByName for
 * the same tag before inserting a new one around the selection.
 */
using System.Linq;
using Galvetix.Base.Utils;
using Galvetix.Telerik.Extensions.Annotations;
using Telerik.Windows.Documents.Model;

namespace Galvetix.Telerik.Extensions.Extensions
{
    public static class RadDocumentEditorExtensions
    {
        #region Topic

        /// <summary>
        /// Appends the topic to the end of section.Blocks, with the heading style picked by depth
        /// through GetHeadingStyleNameByIndex. For example, number "2.1" and title "Scope" give
        /// span text "2.1 Scope", while an empty number gives just "Scope". Both the heading
        /// paragraph and its span carry Tag "topic_" plus tag.
        /// </summary>
        public static void InsertTopicParagraph(this RadDocumentEditor editor, Section section, int depth, string number, string title, string tag)
        {
            // Tema
            var paraStart = new Paragraph();
            // form: Nr Title
            var paraContent = new Paragraph { StyleName = RadDocumentDefaultStyles.GetHeadingStyleNameByIndex(depth), Tag = $"topic_{tag}" };
            var paraEnd = new Paragraph();

            // The read-only range opens in the paragraph before the heading and closes in the one
            // after it. This keeps the heading text protected while the editor respects read-only
            // ranges.
            var start = new ReadOnlyRangeStart();
            var content = new Span { Text = number.IsNullOrEmpty()? title : $"{number} {title}" , Tag = $"topic_{tag}" };
            var end = new ReadOnlyRangeEnd();
            end.PairWithStart(start);

            paraStart.Inlines.Add(start);
            paraContent.Inlines.Add(content);
            paraEnd.Inlines.Add(end);

            section.Blocks.Add(paraStart);
            section.Blocks.Add(paraContent);
            section.Blocks.Add(paraEnd);

            // Two separate empty paragraphs tagged "edit_" plus tag follow the closing marker,
            // outside the read-only range.
            editor.InsertEditParagraph(section, tag);
            editor.InsertEditParagraph(section, tag);
        }

        /// <summary>
        /// Each AddBefore places its block directly in front of blBefore, so successive calls keep
        /// their order. The result is paraStart, paraContent, paraEnd, edit, edit, then blBefore.
        /// </summary>
        public static void InsertTopicParagraphBefore(this RadDocumentEditor editor, Block blBefore, Section section, int depth, string number, string title, string tag)
        {
            // Tema
            var paraStart = new Paragraph();
            // form: Nr Title
            var paraContent = new Paragraph { StyleName = RadDocumentDefaultStyles.GetHeadingStyleNameByIndex(depth), Tag = $"topic_{tag}" };
            var paraEnd = new Paragraph();

            var start = new ReadOnlyRangeStart();
            var content = new Span { Text = number.IsNullOrEmpty() ? title : $"{number} {title}", Tag = $"topic_{tag}" };
            var end = new ReadOnlyRangeEnd();
            end.PairWithStart(start);

            paraStart.Inlines.Add(start);
            paraContent.Inlines.Add(content);
            paraEnd.Inlines.Add(end);

            // Adding all three before the same anchor in this order keeps paraStart first.
            section.Blocks.AddBefore(blBefore, paraStart);
            section.Blocks.AddBefore(blBefore, paraContent);
            section.Blocks.AddBefore(blBefore, paraEnd);

            editor.InsertEditParagraphBefore(blBefore, section, tag);
            editor.InsertEditParagraphBefore(blBefore, section, tag);
        }

        /// <summary>
        /// Same topic layout as InsertTopicParagraph, but placed directly after blAfter in the
        /// section.
        /// </summary>
        public static void InsertTopicParagraphAfter(this RadDocumentEditor editor, Block blAfter, Section section, int depth, string number, string title, string tag)
        {
            // Tema
            var paraStart = new Paragraph();
            // form: Nr Title
            var paraContent = new Paragraph { StyleName = RadDocumentDefaultStyles.GetHeadingStyleNameByIndex(depth), Tag = $"topic_{tag}" };
            var paraEnd = new Paragraph();

            var start = new ReadOnlyRangeStart();
            var content = new Span { Text = number.IsNullOrEmpty() ? title : $"{number} {title}", Tag = $"topic_{tag}" };
            var end = new ReadOnlyRangeEnd();
            end.PairWithStart(start);

            paraStart.Inlines.Add(start);
            paraContent.Inlines.Add(content);
            paraEnd.Inlines.Add(end);

            // Each block is added after the one inserted just before it, rather than after
            // blAfter. Three inserts after blAfter would come out reversed.
            section.Blocks.AddAfter(blAfter, paraStart);
            section.Blocks.AddAfter(paraStart, paraContent);
            section.Blocks.AddAfter(paraContent, paraEnd);

            // Both edit paragraphs go directly after paraEnd, so the second lands between paraEnd
            // and the first. They are identical, so the order has no effect.
            editor.InsertEditParagraphAfter(paraEnd, section, tag);
            editor.InsertEditParagraphAfter(paraEnd, section, tag);
        }

        #endregion

        #region Paragraphs

        /// <summary>
        /// Works on the section's block collection directly rather than through an editor command.
        /// </summary>
        public static void InsertEditParagraph(this RadDocumentEditor editor, Section section, string tag)
        {
            Paragraph p = new Paragraph() {Tag = $"edit_{tag}"};
            section.Blocks.Add(p);
        }

        public static void InsertEditParagraphBefore(this RadDocumentEditor editor, Block blBefore, Section section, string tag)
        {
            Paragraph p = new Paragraph() { Tag = $"edit_{tag}" };
            section.Blocks.AddBefore(blBefore, p);
        }

        public static void InsertEditParagraphAfter(this RadDocumentEditor editor, Block blAfter, Section section, string tag)
        {
            Paragraph p = new Paragraph() { Tag = $"edit_{tag}" };
            section.Blocks.AddAfter(blAfter, p);
        }

        #endregion

        #region Delete - base and remove content

        /// <summary>
        /// Removes only the start and end markers of the first T whose Tag equals tag, leaving the
        /// text they enclosed in place. When no such annotation exists the document is left as is.
        /// </summary>
        public static void DeleteAnnotation<T>(this RadDocumentEditor editor, string tag) where T : AnnotationRangeStart
        {
            editor.RespectReadOnlyRanges = false;
            editor.Document.BeginUpdate();

            var topicStart = editor.Document.GetAnnotationByName<T>(tag);
            if (topicStart != null)
            {
                editor.DeleteAnnotationRange(topicStart);
            }

            editor.Document.EndUpdate();
            editor.RespectReadOnlyRanges = true;
        }

        public static void DeleteAnnotations<T>(this RadDocumentEditor editor) where T : AnnotationRangeStart
        {
            editor.RespectReadOnlyRanges = false;
            editor.Document.BeginUpdate();

            // The markers are copied into a list before any deletion, so the loop does not
            // enumerate the document while changing it. They are handled from the last one in the
            // document to the first.
            var annotationMarkers = editor.Document.GetAnnotationMarkersOfType<T>().Reverse().ToList();
            foreach (var annotationMarker in annotationMarkers)
            {
                editor.DeleteAnnotationRange(annotationMarker);
            }

            editor.Document.EndUpdate();
            editor.RespectReadOnlyRanges = true;
        }

        /// <summary>
        /// Like DeleteAnnotation, but also removes everything between the two markers.
        /// </summary>
        public static void DeleteAnnotationAndContent<T>(this RadDocumentEditor editor, string tag) where T : AnnotationRangeStart
        {
            editor.RespectReadOnlyRanges = false;
            editor.Document.BeginUpdate();

            var topicStart = editor.Document.GetAnnotationByName<T>(tag);
            if (topicStart != null)
            {
                DeleteSingleAnnotationAndContent(editor, topicStart);
            }

            editor.Document.EndUpdate();
            editor.RespectReadOnlyRanges = true;
        }

        public static void DeleteAnnotationsAndContent<T>(this RadDocumentEditor editor) where T : AnnotationRangeStart
        {
            editor.RespectReadOnlyRanges = false;
            editor.Document.BeginUpdate();

            // Snapshot taken before deletion and walked in reverse, as in DeleteAnnotations.
            var annotationMarkers = editor.Document.GetAnnotationMarkersOfType<T>().Reverse().ToList();
            foreach (var annotationMarker in annotationMarkers)
            {
                DeleteSingleAnnotationAndContent(editor, annotationMarker);
            }

            editor.Document.EndUpdate();
            editor.RespectReadOnlyRanges = true;
        }

        /// <summary>
        /// Selects annotation and its content, removes selection.
        /// </summary>
        private static void DeleteSingleAnnotationAndContent<T>(RadDocumentEditor editor, T annotationStart) where T : AnnotationRangeStart
        {
            // Callers switch off RespectReadOnlyRanges first. This helper does not do so itself,
            // so a protected range may not be deletable without that step.
            editor.Document.Selection.SelectAnnotationRange(annotationStart);
            editor.Delete(false);
        }

        /// <summary>
        /// Builds a selection from the start of the element to the position one inline further on,
        /// so it covers just that element, then deletes the selection. The caret is left where the
        /// deletion happened.
        /// </summary>
        public static void DeleteDocumentElement(this RadDocumentEditor editor, Inline element)
        {
            editor.RespectReadOnlyRanges = false;
            editor.Document.BeginUpdate();

            editor.Document.CaretPosition.MoveToStartOfDocumentElement(element);
            editor.Document.Selection.AddSelectionStart(editor.Document.CaretPosition);
            editor.Document.CaretPosition.MoveToNextInline();
            editor.Document.Selection.AddSelectionEnd(editor.Document.CaretPosition);

            editor.Delete(false);

            editor.Document.EndUpdate();
            editor.RespectReadOnlyRanges = true;
        }

        /// <summary>
        /// Removes each T straight from its parent's Children instead of going through editor
        /// deletion. The ToList snapshot is needed because the loop changes the tree it came from.
        /// </summary>
        public static void DeleteElements<T>(this RadDocumentEditor editor) where T : DocumentElement
        { 
            editor.RespectReadOnlyRanges = false;
            editor.Document.BeginUpdate();

            var elements = editor.Document.EnumerateChildrenOfType<T>().ToList();
            foreach (var element in elements)
            {
                element.Parent.Children.Remove(element);
            }

            editor.Document.EndUpdate();
            editor.RespectReadOnlyRanges = true;
        }

        public static void EnableTrackChanges(this RadDocumentEditor editor)
        {
            editor.Document.IsTrackChangesEnabled = true;
        }

        public static void DisableTrackChanges(this RadDocumentEditor editor)
        {
            editor.Document.IsTrackChangesEnabled = false;
        }

        /// <summary>
        /// Accepting every revision folds tracked edits into the document. IsTrackChangesEnabled
        /// itself is not changed.
        /// </summary>
        public static void ClearTrackChanges(this RadDocumentEditor editor)
        {
            editor.RespectReadOnlyRanges = false;
            editor.Document.BeginUpdate();

            editor.AcceptAllRevisions();

            editor.Document.EndUpdate();
            editor.RespectReadOnlyRanges = true;
        }

        #endregion

        #region Create elements

        public static void InsertNsComment(this RadDocumentEditor editor, string tag)
        {
            // History is off for the insertion so it is not recorded as an undoable step. It is
            // set back to true at the end.
            editor.Document.History.IsEnabled = false;
            editor.RespectReadOnlyRanges = false;
            editor.Document.BeginUpdate();

            editor.InsertNsCommentInternal(tag);

            editor.Document.EndUpdate();
            editor.RespectReadOnlyRanges = true;
            editor.Document.History.IsEnabled = true;
        }

        /// <summary>
        /// Any comment with the same tag is deleted first, so the new range replaces it.
        /// InsertAnnotationRange then wraps the current selection, and the new range is left
        /// selected. Always returns true.
        /// </summary>
        private static bool InsertNsCommentInternal(this RadDocumentEditor editor, string tag)
        {
            var startMarker = editor.Document.GetAnnotationByName<CommentAnnotationRangeStart>(tag);
            if (startMarker != null)
            {
                editor.DeleteAnnotationRange(startMarker);
            }

            var start = new CommentAnnotationRangeStart(tag);
            var end = new CommentAnnotationRangeEnd();
            end.PairWithStart(start);
            editor.InsertAnnotationRange(start, end);

            editor.Document.Selection.SelectAnnotationRange(start);
            return true;
        }

        public static void InsertNsKeyword(this RadDocumentEditor editor, string tag)
        {
            editor.Document.History.IsEnabled = false;
            // The selection is widened to whole words before the content check, so partial words
            // get full word boundaries.
            editor.Document.FixSelectionToWholeWords();

            // Rejects a selection holding anything other than spans, such as an image or table,
            // with a warning message box. History must be re-enabled before this early return.
            if (!editor.Document.DoesSelectionContainsOnly<Span>())
            {
               System.Windows.MessageBox.Show("Raktažodžiu galima žymėti tik tekstą.", "Įspėjimas", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
               editor.Document.History.IsEnabled = true;
               return;
            }

            // When the selection start lies inside an existing keyword range, this reselects that
            // whole range. The new keyword is then inserted around the enlarged selection.
            editor.Document.GetAnnotationStartEndPosition<KeywordAnnotationRangeStart>(out var start, out var end);
            editor.RespectReadOnlyRanges = false;

            editor.InsertNsKeywordInternal(tag, start, end);

            editor.RespectReadOnlyRanges = true;
            editor.Document.History.IsEnabled = true;
        }

        /// <summary>
        /// Deletes the keyword range found for this tag, then inserts a new keyword range around
        /// the current selection. Always returns true.
        /// </summary>
        private static bool InsertNsKeywordInternal(this RadDocumentEditor editor, string tag, DocumentPosition start, DocumentPosition end)
        {
            var startMarker = editor.Document.GetAnnotationByName<KeywordAnnotationRangeStart>(tag);
            if (startMarker != null)
            {
                editor.DeleteAnnotationRange(startMarker);
            }

            var startMark = new KeywordAnnotationRangeStart(tag);
            var endMark = new KeywordAnnotationRangeEnd();
            endMark.PairWithStart(startMark);

            editor.InsertAnnotationRange(startMark, endMark);

            return true;
        }

        #endregion
    }
}
