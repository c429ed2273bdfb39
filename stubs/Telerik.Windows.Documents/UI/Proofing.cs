// Stand-in for Telerik UI for WPF (spell checking), written from this program's callers:
// only the members 002 uses; not the vendor's code.
using System;
using System.Globalization;
using System.IO;

namespace Telerik.Windows.Documents.Proofing
{
    /// <summary>A word list; the stand-in checks no spelling, so the words are not kept.</summary>
    public class RadDictionary
    {
        public void Load(Stream stream)
        {
        }
    }

    public class RadEn_USDictionary : RadDictionary
    {
    }

    /// <summary>The rich text box's spell checker; with no checking, it keeps no dictionaries.</summary>
    public class SpellChecker
    {
        public void AddDictionary(RadDictionary dictionary, CultureInfo culture)
        {
        }
    }
}

namespace Telerik.Windows.Documents.Fixed
{
    /// <summary>A PDF document to show; the stand-in viewer shows none, so the URI is not kept.</summary>
    public class PdfDocumentSource
    {
        public PdfDocumentSource(Uri uri)
        {
        }
    }
}
