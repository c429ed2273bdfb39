// Stand-in for Telerik UI for WPF (spell checking), written from this program's callers:
// only the members 002 uses; not the vendor's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Telerik.Windows.Documents.Proofing
{
    /// <summary>A word list, one word a line.</summary>
    public class RadDictionary
    {
        private readonly HashSet<string> _words = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);

        public void Load(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0) _words.Add(line.Trim());
                }
            }
        }
    }

    public class RadEn_USDictionary : RadDictionary
    {
    }

    /// <summary>The rich text box's spell checker: the dictionaries it checks against, by culture.</summary>
    public class SpellChecker
    {
        private readonly Dictionary<CultureInfo, List<RadDictionary>> _dictionaries = new Dictionary<CultureInfo, List<RadDictionary>>();

        public void AddDictionary(RadDictionary dictionary, CultureInfo culture)
        {
            if (!_dictionaries.TryGetValue(culture, out var list)) _dictionaries[culture] = list = new List<RadDictionary>();
            list.Add(dictionary);
        }
    }
}

namespace Telerik.Windows.Documents.Fixed
{
    /// <summary>A PDF document to show, read from a URI.</summary>
    public class PdfDocumentSource
    {
        public PdfDocumentSource(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }
    }
}
