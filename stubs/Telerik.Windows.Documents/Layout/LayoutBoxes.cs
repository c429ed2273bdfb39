// Stand-in for Telerik UI for WPF (rich text document model), written from this program's callers:
// only the members 002, 004 and 007 use; not the vendor's code. The stand-in lays nothing out: boxes
// name their element and carry empty geometry.
using Telerik.Windows.Documents.Model;

namespace Telerik.Windows.Documents.Layout
{
    /// <summary>
    /// IsRtl is never set, so every box reads as left-to-right, even in a paragraph whose
    /// FlowDirection is right-to-left, while Telerik's layout marks right-to-left boxes as such.
    /// </summary>
    public struct RectangleF
    {
        public static readonly RectangleF Empty = new RectangleF();

        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public float Left => X;

        public float Top => Y;

        public float Right => X + Width;

        public float Bottom => Y + Height;

        public static bool operator ==(RectangleF a, RectangleF b)
        {
            return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        }

        public static bool operator !=(RectangleF a, RectangleF b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is RectangleF r && r == this;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode() ^ Width.GetHashCode() ^ Height.GetHashCode();
        }
    }

    /// <summary>Page margins, the same on every side; the stand-in lays out no pages, so they are not kept.</summary>
    public class Padding
    {
        public Padding(int all)
        {
        }
    }

    public class LineInfo
    {
        public float BaselineOffset { get; }

        public float Height { get; }
    }

    public class ParagraphLineSegmentInfo
    {
    }

    public class LayoutBox
    {
        public RectangleF ControlBoundingRectangle { get; }

        public float BaselineOffset { get; }

        public bool IsRtl { get; }

        public LineInfo LineInfo { get; } = new LineInfo();

        public ParagraphLineSegmentInfo LineSegmentInfo { get; }
    }

    public class InlineLayoutBox : LayoutBox
    {
        internal InlineLayoutBox(Inline inline)
        {
            AssociatedInline = inline;
        }

        public Inline AssociatedInline { get; }

        public bool IsFormattingSymbol => this is FormattingSymbolLayoutBox;
    }

    public static class FormattingSymbols
    {
        public const char CarriageReturn = '\r';
        public const char Tab = '\t';
    }

    /// <summary>The box of a paragraph mark or a tab.</summary>
    public class FormattingSymbolLayoutBox : InlineLayoutBox
    {
        internal FormattingSymbolLayoutBox(Inline inline, char formattingSymbol) : base(inline)
        {
            FormattingSymbol = formattingSymbol;
        }

        public char FormattingSymbol { get; }
    }

    public class SpanLayoutBox : InlineLayoutBox
    {
        internal SpanLayoutBox(Span span) : base(span)
        {
        }

        public Span AssociatedSpan => (Span)AssociatedInline;
    }

    public class ImageLayoutBox : InlineLayoutBox
    {
        internal ImageLayoutBox(ImageInline image) : base(image)
        {
        }

        public ImageInline AssociatedInlineImage => (ImageInline)AssociatedInline;
    }

    public class FloatingBlockLayoutBox : LayoutBox
    {
        internal FloatingBlockLayoutBox(Inline floatingBlock)
        {
            AssociatedFloatingBlock = floatingBlock;
        }

        public Inline AssociatedFloatingBlock { get; }
    }

    public class SectionLayoutBox : LayoutBox
    {
        internal SectionLayoutBox(Section section)
        {
            AssociatedSection = section;
        }

        public Section AssociatedSection { get; }
    }
}
