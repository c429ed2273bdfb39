// Stand-in for Telerik UI for WPF (rich text document model), written from this program's callers:
// only the members 002, 004 and 007 use; not the vendor's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Telerik.Windows.Documents.UI.TextDecorations.DecorationProviders;

namespace Telerik.Windows.Documents.Model
{
    public enum BaselineAlignment { Baseline, Subscript, Superscript }

    public enum RadTextAlignment { Left, Center, Right, Justify }

    public enum RadVerticalAlignment { Top, Center }

    public enum PageOrientation { Portrait, Landscape }

    public class Span : Inline
    {
        public static readonly StylePropertyDefinition FontFamilyProperty = new StylePropertyDefinition();
        public static readonly StylePropertyDefinition FontSizeProperty = new StylePropertyDefinition();

        public string Text { get; set; }

        public FontFamily FontFamily { get; set; }

        public double FontSize { get; set; }

        public FontStyle FontStyle { get; set; } = FontStyles.Normal;

        public FontWeight FontWeight { get; set; } = FontWeights.Normal;

        public Color ForeColor { get; set; } = Colors.Black;

        public Color HighlightColor { get; set; } = Colors.Transparent;

        public bool Underline { get; set; }

        public bool Strikethrough { get; set; }

        public BaselineAlignment BaselineAlignment { get; set; }

        internal override int Length => Text?.Length ?? 0;

        protected override void CopyContentFromOverride(DocumentElement fromElement)
        {
            base.CopyContentFromOverride(fromElement);
            var from = (Span)fromElement;
            Text = from.Text;
            FontFamily = from.FontFamily;
            FontSize = from.FontSize;
            FontStyle = from.FontStyle;
            FontWeight = from.FontWeight;
            ForeColor = from.ForeColor;
            HighlightColor = from.HighlightColor;
            Underline = from.Underline;
            Strikethrough = from.Strikethrough;
            BaselineAlignment = from.BaselineAlignment;
        }
    }

    public class ImageInline : Inline
    {
        public ImageInline()
        {
        }

        /// <summary>Keeps the image bytes (as base64 in RawData).</summary>
        public ImageInline(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                RawData = Convert.ToBase64String(ms.ToArray());
            }
        }

        public string RawData { get; set; }

        public string Extension { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>The picture decoded from RawData, or null when there is none or it does not decode.</summary>
        public ImageSource ImageSource
        {
            get
            {
                if (string.IsNullOrEmpty(RawData)) return null;
                try
                {
                    return BitmapFrame.Create(new MemoryStream(Convert.FromBase64String(RawData)), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        protected override void CopyContentFromOverride(DocumentElement fromElement)
        {
            base.CopyContentFromOverride(fromElement);
            var from = (ImageInline)fromElement;
            RawData = from.RawData;
            Extension = from.Extension;
            Width = from.Width;
            Height = from.Height;
        }
    }

    public class FloatingImageBlock : Inline
    {
        public ImageInline ImageInline { get; set; }

        protected override void CopyContentFromOverride(DocumentElement fromElement)
        {
            base.CopyContentFromOverride(fromElement);
            ImageInline = ((FloatingImageBlock)fromElement).ImageInline?.CreateDeepCopy() as ImageInline;
        }
    }

    /// <summary>
    /// Value has no setter and there is no constructor here, so every width unit reads as 0, while
    /// in Telerik a width unit gets its type and value when it is created.
    /// </summary>
    public class TableWidthUnit
    {
        public double Value { get; }
    }

    public class Table : Block
    {
        public DocumentElementCollection<TableRow> Rows => new DocumentElementCollection<TableRow>(this);

        public List<TableWidthUnit> GridColumnWidthsSerializationInfo { get; } = new List<TableWidthUnit>();

        public TableWidthUnit PreferredWidth { get; set; }

        public TableWidthUnit GetGridColumnWidth(int columnIndex)
        {
            return columnIndex < GridColumnWidthsSerializationInfo.Count ? GridColumnWidthsSerializationInfo[columnIndex] : null;
        }

        protected override void CopyContentFromOverride(DocumentElement fromElement)
        {
            base.CopyContentFromOverride(fromElement);
            var from = (Table)fromElement;
            GridColumnWidthsSerializationInfo.AddRange(from.GridColumnWidthsSerializationInfo);
            PreferredWidth = from.PreferredWidth;
        }
    }

    public class TableRow : DocumentElement
    {
        public DocumentElementCollection<TableCell> Cells => new DocumentElementCollection<TableCell>(this);

        public double Height { get; set; }

        protected override void CopyContentFromOverride(DocumentElement fromElement)
        {
            base.CopyContentFromOverride(fromElement);
            Height = ((TableRow)fromElement).Height;
        }
    }

    public class TableCell : DocumentElement
    {
        public DocumentElementCollection<Block> Blocks => new DocumentElementCollection<Block>(this);

        public int ColumnSpan { get; set; } = 1;

        public int RowSpan { get; set; } = 1;

        public TableWidthUnit PreferredWidth { get; set; }

        public RadVerticalAlignment VerticalAlignment { get; set; }

        protected override void CopyContentFromOverride(DocumentElement fromElement)
        {
            base.CopyContentFromOverride(fromElement);
            var from = (TableCell)fromElement;
            ColumnSpan = from.ColumnSpan;
            RowSpan = from.RowSpan;
            PreferredWidth = from.PreferredWidth;
            VerticalAlignment = from.VerticalAlignment;
        }
    }

    /// <summary>Names a style property that a style definition can carry (see StyleDefinition.SetPropertyValue).</summary>
    public class StylePropertyDefinition
    {
        internal StylePropertyDefinition()
        {
        }
    }

    public class StyleDefinition
    {
        public string Name { get; set; }

        public SpanProperties SpanProperties { get; } = new SpanProperties();

        public ParagraphProperties ParagraphProperties { get; } = new ParagraphProperties();

        /// <summary>
        /// Only FontFamilyProperty and FontSizeProperty are stored, and any other property throws
        /// ArgumentException, while Telerik's StyleDefinition accepts the other style properties it
        /// defines.
        /// </summary>
        public void SetPropertyValue(StylePropertyDefinition property, object value)
        {
            if (property == Span.FontFamilyProperty) SpanProperties.FontFamily = (FontFamily)value;
            else if (property == Span.FontSizeProperty) SpanProperties.FontSize = (double)value;
            else throw new ArgumentException("Unknown style property", nameof(property));
        }
    }

    public class SpanProperties
    {
        public FontFamily FontFamily { get; set; }

        public double FontSize { get; set; }

        public FontStyle FontStyle { get; set; } = FontStyles.Normal;

        public FontWeight FontWeight { get; set; } = FontWeights.Normal;

        public bool Strikethrough { get; set; }

        public object UnderlineDecoration { get; } = new NoneLineDecoration();
    }

    public class ParagraphProperties
    {
        public FlowDirection FlowDirection { get; set; }

        public RadTextAlignment TextAlignment { get; set; }
    }
}

namespace Telerik.Windows.Documents.UI.TextDecorations.DecorationProviders
{
    /// <summary>The underline decoration of text that is not underlined.</summary>
    public class NoneLineDecoration
    {
    }
}
