// Stand-in for Telerik UI for WPF (document format providers), written from this program's callers:
// only the members 002, 004 and 007 use; not the vendor's code. Providers are found by extension among
// the types handed to RadCompositionInitializer.Catalog. Plain text export works; the stand-in has no
// XAML, RTF, DOCX, HTML or PDF serializer, so those providers refuse to import or export.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media;
using Telerik.Windows.Documents.Model;

namespace Telerik.Windows.Documents.FormatProviders
{
    public abstract class DocumentFormatProviderBase
    {
        /// <summary>The extension the provider is found by (see DocumentFormatProvidersManager), or null.</summary>
        internal virtual string Extension => null;

        public virtual RadDocument Import(Stream input)
        {
            throw new NotSupportedException(GetType().Name + ": the stand-in has no serializer for this format.");
        }

        public virtual void Export(RadDocument document, Stream output)
        {
            throw new NotSupportedException(GetType().Name + ": the stand-in has no serializer for this format.");
        }
    }

    public interface ITextBasedDocumentFormatProvider
    {
        RadDocument Import(string input);

        string Export(RadDocument document);
    }

    public static class DocumentFormatProvidersManager
    {
        private static readonly List<DocumentFormatProviderBase> Providers = new List<DocumentFormatProviderBase>();

        internal static void RegisterFormatProvider(DocumentFormatProviderBase provider)
        {
            Providers.RemoveAll(p => p.GetType() == provider.GetType());
            Providers.Add(provider);
        }

        /// <summary>The registered provider for the extension (without the dot), or null.</summary>
        public static DocumentFormatProviderBase GetProviderByExtension(string extension)
        {
            return Providers.LastOrDefault(p => string.Equals(p.Extension, extension, StringComparison.OrdinalIgnoreCase));
        }
    }
}

namespace Telerik.Windows.Documents.FormatProviders.Txt
{
    using Telerik.Windows.Documents.FormatProviders;

    public class TxtFormatProvider : DocumentFormatProviderBase
    {
        /// <summary>The text of the document's spans, a line per paragraph.</summary>
        public string Export(RadDocument document)
        {
            var lines = document.EnumerateChildrenOfType<Paragraph>()
                .Select(p => string.Concat(p.Inlines.OfType<Span>().Select(s => s.Text)));
            return string.Join(Environment.NewLine, lines);
        }
    }
}

namespace Telerik.Windows.Documents.FormatProviders.Rtf
{
    using Telerik.Windows.Documents.FormatProviders;

    /// <summary>Raised by no import, as the stand-in has no RTF reader.</summary>
    public class FontSubstitutingEventArgs : EventArgs
    {
        public string OriginalFontName { get; }

        public FontFamily SubstitutionFontFamily { get; set; }
    }

    public class RtfImportSettings
    {
        public event EventHandler<FontSubstitutingEventArgs> FontSubstituting;
    }

    public class RtfFormatProvider : DocumentFormatProviderBase
    {
        internal override string Extension => "rtf";

        public RtfImportSettings ImportSettings { get; set; }
    }
}

namespace Telerik.Windows.Documents.FormatProviders.Html
{
    using Telerik.Windows.Documents.FormatProviders;

    public class HtmlFormatProvider : DocumentFormatProviderBase
    {
    }
}

namespace Telerik.Windows.Documents.FormatProviders.Pdf
{
    using Telerik.Windows.Documents.FormatProviders;

    public class PdfFormatProvider : DocumentFormatProviderBase
    {
    }
}

namespace Telerik.Windows.Documents.FormatProviders.OpenXml.Docx
{
    using Telerik.Windows.Documents.FormatProviders;

    public class DocxFormatProvider : DocumentFormatProviderBase
    {
    }
}

namespace Telerik.Windows.Documents.FormatProviders.Xaml
{
    using Telerik.Windows.Documents.FormatProviders;

    public enum ImageExportMode { ImageExportingEvent }

    /// <summary>Raised by no export, as the stand-in has no XAML writer.</summary>
    public class ImageExportingEventArgs : EventArgs
    {
        public ImageInline Image { get; }

        /// <summary>XAML the handler writes in place of the image.</summary>
        public string XamlContent { get; set; }
    }

    /// <summary>Raised by no import, as the stand-in has no XAML reader.</summary>
    public class ImageImportedEventArgs : EventArgs
    {
        public ImageInline Image { get; }
    }

    public class XamlExportSettings
    {
        public ImageExportMode ImageExportMode { get; set; }

        public event EventHandler<ImageExportingEventArgs> ImageExporting;
    }

    public class XamlImportSettings
    {
        public event EventHandler<ImageImportedEventArgs> ImageImported;
    }

    public class XamlFormatProvider : DocumentFormatProviderBase, ITextBasedDocumentFormatProvider
    {
        internal override string Extension => "xaml";

        public XamlExportSettings ExportSettings { get; set; }

        public XamlImportSettings ImportSettings { get; set; }

        public RadDocument Import(string input)
        {
            return Import(new MemoryStream(Encoding.UTF8.GetBytes(input)));
        }

        public string Export(RadDocument document)
        {
            using (var ms = new MemoryStream())
            {
                Export(document, ms);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
