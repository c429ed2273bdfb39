// Stand-in for Telerik UI for WPF (rich text document model), written from this program's callers:
// only the members 002, 004 and 007 use; not the vendor's code. A position is an inline of the document
// and an offset in it (a character index in a span; 0 or 1 for any other inline).
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Documents.Layout;

namespace Telerik.Windows.Documents.Model
{
    public class DocumentPosition
    {
        private readonly RadDocument _document;

        public DocumentPosition(RadDocument document)
        {
            _document = document;
            var first = Inlines().FirstOrDefault();
            Inline = first;
        }

        public DocumentPosition(DocumentPosition position) : this(position, false)
        {
        }

        /// <summary>
        /// trackDocumentChanges is ignored, so the copy keeps its inline and offset whatever edits
        /// follow, unlike Telerik, where a tracking position moves with changes to the document.
        /// </summary>
        public DocumentPosition(DocumentPosition position, bool trackDocumentChanges)
        {
            _document = position._document;
            Inline = position.Inline;
            Offset = position.Offset;
        }

        public event EventHandler PositionChanged;

        internal RadDocument Document => _document;

        internal Inline Inline { get; private set; }

        internal int Offset { get; private set; }

        internal void Set(Inline inline, int offset)
        {
            Inline = inline;
            Offset = inline == null ? 0 : Math.Max(0, Math.Min(offset, inline.Length));
            PositionChanged?.Invoke(this, EventArgs.Empty);
        }

        internal List<Inline> Inlines()
        {
            return _document.EnumerateChildrenOfType<Inline>().ToList();
        }

        internal int InlineIndex => Inline == null ? -1 : Inlines().IndexOf(Inline);

        public Inline GetCurrentInline()
        {
            return Inline;
        }

        public SectionLayoutBox GetCurrentSectionBox()
        {
            DocumentElement e = Inline;
            while (e != null && !(e is Section)) e = e.Parent;
            return new SectionLayoutBox((Section)e ?? _document.Sections.First);
        }

        /// <summary>Negative, zero or positive as this position is before, at or after the other.</summary>
        public int CompareTo(DocumentPosition other)
        {
            var byInline = InlineIndex.CompareTo(other.InlineIndex);
            return byInline != 0 ? byInline : Offset.CompareTo(other.Offset);
        }

        public void MoveToInline(Inline inline)
        {
            Set(inline, 0);
        }

        public void MoveToStartOfDocumentElement(DocumentElement element)
        {
            var inline = element as Inline ?? element?.EnumerateChildrenOfType<Inline>().FirstOrDefault();
            if (inline != null) Set(inline, 0);
        }

        public void MoveToEndOfDocumentElement(DocumentElement element)
        {
            var inline = element as Inline ?? element?.EnumerateChildrenOfType<Inline>().LastOrDefault();
            if (inline != null) Set(inline, inline.Length);
        }

        public void MoveToLastPositionInDocument()
        {
            var last = Inlines().LastOrDefault();
            Set(last, last?.Length ?? 0);
        }

        public void MoveToLastPositionInPreviousParagraph()
        {
            var paragraph = Inline?.Parent as Paragraph;
            var paragraphs = _document.EnumerateChildrenOfType<Paragraph>().ToList();
            var index = paragraphs.IndexOf(paragraph);
            for (var i = index - 1; i >= 0; i--)
            {
                var last = paragraphs[i].Inlines.Last;
                if (last != null)
                {
                    Set(last, last.Length);
                    return;
                }
            }
        }

        /// <summary>One position forward: the next character of a span, else the start of the next inline.</summary>
        public bool MoveToNext()
        {
            if (Inline == null) return false;
            if (Offset + 1 < Inline.Length)
            {
                Set(Inline, Offset + 1);
                return true;
            }
            return MoveToNextInline() || MoveToEndOfInline();
        }

        public bool MoveToNextInline()
        {
            var inlines = Inlines();
            var index = inlines.IndexOf(Inline);
            if (index < 0 || index + 1 >= inlines.Count) return MoveToEndOfInline();
            Set(inlines[index + 1], 0);
            return true;
        }

        private bool MoveToEndOfInline()
        {
            if (Inline == null || Offset == Inline.Length) return false;
            Set(Inline, Inline.Length);
            return true;
        }

        public void MoveToCurrentWordStart()
        {
            var text = (Inline as Span)?.Text;
            if (text == null) return;
            var i = Offset;
            while (i > 0 && char.IsLetterOrDigit(text[i - 1])) i--;
            Set(Inline, i);
        }

        public void MoveToCurrentWordEnd()
        {
            var text = (Inline as Span)?.Text;
            if (text == null) return;
            var i = Offset;
            while (i < text.Length && char.IsLetterOrDigit(text[i])) i++;
            Set(Inline, i);
        }

        public void MoveToPreviousWordStart()
        {
            var text = (Inline as Span)?.Text;
            if (text == null) return;
            var i = Offset;
            while (i > 0 && !char.IsLetterOrDigit(text[i - 1])) i--;
            while (i > 0 && char.IsLetterOrDigit(text[i - 1])) i--;
            Set(Inline, i);
        }
    }
}
