// Stand-in for Telerik UI for WPF (rich text document model), written from this program's callers:
// only the members 002, 004 and 007 use; not the vendor's code. A selection is a list of ranges between
// two document positions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telerik.Windows.Documents.Layout;
using Telerik.Windows.Documents.Model;

namespace Telerik.Windows.Documents.Selection
{
    public class SelectionRange
    {
        internal SelectionRange(DocumentPosition start, DocumentPosition end)
        {
            if (start.CompareTo(end) > 0)
            {
                var t = start;
                start = end;
                end = t;
            }
            StartPosition = start;
            EndPosition = end;
        }

        public DocumentPosition StartPosition { get; }

        public DocumentPosition EndPosition { get; }

        public bool IsEmpty => StartPosition.CompareTo(EndPosition) == 0;

        public bool ContainsPosition(DocumentPosition position)
        {
            return StartPosition.CompareTo(position) <= 0 && position.CompareTo(EndPosition) <= 0;
        }

        /// <summary>The covered part of each inline of the range: the inline, and the offsets it is covered from and to.</summary>
        internal IEnumerable<Tuple<Inline, int, int>> Pieces()
        {
            var inlines = StartPosition.Inlines();
            int first = StartPosition.InlineIndex, last = EndPosition.InlineIndex;
            for (var i = Math.Max(first, 0); i >= 0 && i <= last; i++)
            {
                var from = i == first ? StartPosition.Offset : 0;
                var to = i == last ? EndPosition.Offset : inlines[i].Length;
                if (to > from) yield return Tuple.Create(inlines[i], from, to);
            }
        }
    }

    public class SelectionRangeCollection : IEnumerable<SelectionRange>
    {
        internal readonly List<SelectionRange> Items = new List<SelectionRange>();

        public SelectionRange First => Items.FirstOrDefault();

        public SelectionRange Last => Items.LastOrDefault();

        public IEnumerator<SelectionRange> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class DocumentSelection
    {
        private readonly RadDocument _document;
        private DocumentPosition _pendingStart;

        public DocumentSelection(RadDocument document)
        {
            _document = document;
        }

        public SelectionRangeCollection Ranges { get; } = new SelectionRangeCollection();

        public bool IsEmpty => Ranges.All(r => r.IsEmpty);

        public void Clear()
        {
            Ranges.Items.Clear();
            _pendingStart = null;
        }

        public void SetSelectionStart(DocumentPosition position)
        {
            Clear();
            AddSelectionStart(position);
        }

        public void AddSelectionStart(DocumentPosition position)
        {
            _pendingStart = new DocumentPosition(position);
        }

        /// <summary>Closes the range opened by the last SetSelectionStart/AddSelectionStart.</summary>
        public void AddSelectionEnd(DocumentPosition position)
        {
            if (_pendingStart == null) return;
            Ranges.Items.Add(new SelectionRange(_pendingStart, new DocumentPosition(position)));
            _pendingStart = null;
        }

        public void SelectAll()
        {
            Clear();
            var start = new DocumentPosition(_document);
            var end = new DocumentPosition(_document);
            end.MoveToLastPositionInDocument();
            Ranges.Items.Add(new SelectionRange(start, end));
        }

        /// <summary>Selects an annotation range together with its two markers.</summary>
        public void SelectAnnotationRange(AnnotationRangeStart rangeStart)
        {
            Clear();
            var start = new DocumentPosition(_document);
            start.MoveToStartOfDocumentElement(rangeStart);
            var end = new DocumentPosition(start);
            end.MoveToEndOfDocumentElement((DocumentElement)rangeStart.End ?? rangeStart);
            Ranges.Items.Add(new SelectionRange(start, end));
        }

        internal IEnumerable<Tuple<Inline, int, int>> Pieces()
        {
            return Ranges.SelectMany(r => r.Pieces()).ToList();
        }

        public string GetSelectedText()
        {
            var text = new StringBuilder();
            foreach (var piece in Pieces())
            {
                if (piece.Item1 is Span span) text.Append(span.Text.Substring(piece.Item2, piece.Item3 - piece.Item2));
            }
            return text.ToString();
        }

        /// <summary>The inline when the selection is exactly one whole inline, else null.</summary>
        public Inline GetSelectedSingleInline()
        {
            var pieces = Pieces().ToList();
            if (pieces.Count != 1) return null;
            var piece = pieces[0];
            return piece.Item2 == 0 && piece.Item3 == piece.Item1.Length ? piece.Item1 : null;
        }

        public IEnumerable<T> GetAnnotationMarkersOfType<T>() where T : AnnotationRangeStart
        {
            return Pieces().Select(p => p.Item1).OfType<T>().Distinct().ToList();
        }

        public IEnumerable<LayoutBox> GetSelectedBoxes()
        {
            return Pieces().Select(p => p.Item1.FirstLayoutBox).Distinct().ToList();
        }
    }
}
