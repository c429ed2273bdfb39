// Stand-in for Telerik UI for WPF (rich text document model), written from this program's callers:
// only the members 002, 004 and 007 use; not the vendor's code. Edits work on the element tree at the
// caret or the selection; there is no undo history and no revision tracking.
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Documents.Layout;
using Telerik.Windows.Documents.Selection;

namespace Telerik.Windows.Documents.Model
{
    /// <summary>The selected content, copied into a document of its own.</summary>
    public class DocumentFragment
    {
        private readonly RadDocument _document;

        public DocumentFragment(DocumentSelection selection)
        {
            _document = new RadDocument();
            var section = new Section();
            _document.Sections.Add(section);
            var map = new Dictionary<DocumentElement, DocumentElement>();
            Paragraph source = null, target = null;
            foreach (var piece in selection.Pieces())
            {
                var paragraph = piece.Item1.Parent as Paragraph;
                if (target == null || paragraph != source)
                {
                    source = paragraph;
                    target = paragraph == null ? new Paragraph() : (Paragraph)paragraph.CopyShallow();
                    section.Blocks.Add(target);
                }
                var copy = (Inline)piece.Item1.CopyShallow();
                if (copy is Span span) span.Text = span.Text.Substring(piece.Item2, piece.Item3 - piece.Item2);
                map[piece.Item1] = copy;
                target.Inlines.Add(copy);
            }
            // Ends copied together with their start close the copied start; an end whose start lies before the
            // selection gets a new start at the beginning of the fragment.
            foreach (var pair in map)
            {
                if (!(pair.Key is AnnotationRangeEnd end)) continue;
                var endCopy = (AnnotationRangeEnd)pair.Value;
                if (end.Start != null && map.TryGetValue(end.Start, out var startCopy))
                {
                    endCopy.PairWithStart((AnnotationRangeStart)startCopy);
                }
                else
                {
                    var newStart = endCopy.NewRangeStart();
                    var first = section.Blocks.First as Paragraph;
                    first.Inlines.AddBefore(first.Inlines.First, newStart);
                    endCopy.PairWithStart(newStart);
                }
            }
        }

        public RadDocument ToDocument()
        {
            return (RadDocument)_document.CreateDeepCopy();
        }
    }

    public class RadDocumentEditor
    {
        public RadDocumentEditor(RadDocument document)
        {
            Document = document;
        }

        public RadDocument Document { get; }

        public bool RespectReadOnlyRanges { get; set; } = true;

        public bool RespectNonDeletableRanges { get; set; } = true;

        /// <summary>The stand-in tracks no revisions, so there are none to accept.</summary>
        public void AcceptAllRevisions()
        {
        }

        /// <summary>The stand-in lays out no pages, so margins change nothing.</summary>
        public void ChangeSectionPageMargin(Padding margin)
        {
        }

        public void ChangeSectionActualPageMargin(Padding margin)
        {
        }

        /// <summary>Deletes the selected content; with nothing selected, nothing is deleted.</summary>
        public void Delete(bool deletePrevious)
        {
            var pieces = Document.Selection.Pieces().ToList();
            if (pieces.Count == 0) return;
            var caret = new DocumentPosition(Document.Selection.Ranges.First.StartPosition);
            foreach (var piece in pieces)
            {
                if (piece.Item1 is Span span && (piece.Item2 > 0 || piece.Item3 < span.Length))
                    span.Text = span.Text.Remove(piece.Item2, piece.Item3 - piece.Item2);
                else
                    piece.Item1.Parent?.RemoveChild(piece.Item1);
            }
            Document.Selection.Clear();
            var inline = caret.Inline;
            if (inline?.Parent != null) Document.CaretPosition.Set(inline, caret.Offset);
            else Document.CaretPosition.Set(caret.Inlines().FirstOrDefault(), 0);
        }

        /// <summary>Removes the two markers of the range; its content stays.</summary>
        public void DeleteAnnotationRange(AnnotationRangeStart rangeStart)
        {
            var end = rangeStart.End;
            rangeStart.Parent?.RemoveChild(rangeStart);
            end?.Parent?.RemoveChild(end);
        }

        /// <summary>Removes the bookmark's start marker and unpairs it; the program removes the end marker itself.</summary>
        public void DeleteBookmark(BookmarkRangeStart bookmark)
        {
            RemoveStartMarker(bookmark);
        }

        public void DeleteComment(CommentRangeStart comment)
        {
            RemoveStartMarker(comment);
        }

        private static void RemoveStartMarker(AnnotationRangeStart start)
        {
            if (start == null) return;
            start.End?.PairWithStart(null);
            start.Parent?.RemoveChild(start);
        }

        /// <summary>Puts the two markers around the selection, or both at the caret when nothing is selected.</summary>
        public void InsertAnnotationRange(AnnotationRangeStart rangeStart, AnnotationRangeEnd rangeEnd)
        {
            if (rangeEnd.Start != rangeStart) rangeEnd.PairWithStart(rangeStart);
            var range = Document.Selection.Ranges.FirstOrDefault(r => !r.IsEmpty);
            if (range == null)
            {
                InsertAt(Document.CaretPosition, rangeStart, rangeEnd);
                return;
            }
            var start = new DocumentPosition(range.StartPosition);
            var end = new DocumentPosition(range.EndPosition);
            InsertAt(end, rangeEnd);
            InsertAt(start, rangeStart);
        }

        public void InsertBookmark(string name)
        {
            var end = new BookmarkRangeEnd();
            var start = new BookmarkRangeStart { Name = name };
            end.PairWithStart(start);
            InsertAnnotationRange(start, end);
        }

        /// <summary>
        /// Inserts the fragment at the caret: the inlines of its first paragraph into the caret's paragraph, any
        /// further blocks after that paragraph.
        /// </summary>
        public void InsertFragment(DocumentFragment fragment)
        {
            var blocks = fragment.ToDocument().Sections.SelectMany(s => s.Blocks).ToList();
            if (blocks.Count == 0) return;
            var firstBlock = blocks[0] as Paragraph;
            if (firstBlock != null)
            {
                InsertAt(Document.CaretPosition, firstBlock.Inlines.ToArray());
                blocks.RemoveAt(0);
            }
            var anchor = (DocumentElement)Document.CaretPosition.Inline?.Parent ?? EnsureParagraph();
            foreach (var block in blocks)
            {
                anchor.Parent.InsertChild(anchor.Parent.ChildList.IndexOf(anchor) + 1, block);
                anchor = block;
            }
        }

        /// <summary>Inserts inlines at the position, splitting a span there; the position then stands after them.</summary>
        internal void InsertAt(DocumentPosition position, params Inline[] inlines)
        {
            if (inlines.Length == 0) return;
            var at = position.Inline;
            DocumentElement parent;
            int index;
            if (at?.Parent == null)
            {
                parent = EnsureParagraph();
                index = parent.ChildList.Count;
            }
            else
            {
                parent = at.Parent;
                index = parent.ChildList.IndexOf(at);
                if (position.Offset >= at.Length && at.Length > 0)
                {
                    index++;
                }
                else if (position.Offset > 0 && at is Span span)
                {
                    var tail = (Span)span.CopyShallow();
                    tail.Text = span.Text.Substring(position.Offset);
                    span.Text = span.Text.Substring(0, position.Offset);
                    parent.InsertChild(++index, tail);
                }
            }
            foreach (var inline in inlines)
                parent.InsertChild(index++, inline);
            var last = inlines[inlines.Length - 1];
            position.Set(last, last.Length);
        }

        private Paragraph EnsureParagraph()
        {
            var paragraph = Document.EnumerateChildrenOfType<Paragraph>().LastOrDefault();
            if (paragraph != null) return paragraph;
            var section = Document.Sections.Last;
            if (section == null)
            {
                section = new Section();
                Document.Sections.Add(section);
            }
            paragraph = new Paragraph();
            section.Blocks.Add(paragraph);
            return paragraph;
        }
    }
}
