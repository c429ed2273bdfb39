// Stand-in for Telerik UI for WPF (rich text document model), written from this program's callers:
// only the members 002, 004 and 007 use; not the vendor's code. There is no layout engine: measuring
// and arranging do nothing, and statistics count what the tree holds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Telerik.Windows.Documents.Lists;
using Telerik.Windows.Documents.Selection;

namespace Telerik.Windows.Documents.Model
{
    public class RadDocument : DocumentElement
    {
        private DocumentSelection _selection;
        private DocumentPosition _caretPosition;

        public SectionCollection Sections => new SectionCollection(this);

        public DocumentSelection Selection => _selection ?? (_selection = new DocumentSelection(this));

        public DocumentPosition CaretPosition => _caretPosition ?? (_caretPosition = new DocumentPosition(this));

        /// <summary>The document's default style; its span properties are the fonts of text that sets none.</summary>
        public StyleDefinition Style { get; } = new StyleDefinition();

        public DocumentHistory History { get; } = new DocumentHistory();

        public bool IsTrackChangesEnabled { get; set; }

        public ListManager ListManager { get; } = new ListManager();

        public DocumentProtectionSettings ProtectionSettings { get; } = new DocumentProtectionSettings();

        /// <summary>Page size of new sections, in device-independent pixels (A4).</summary>
        public Size SectionDefaultPageSize { get; } = new Size(793.7, 1122.5);

        /// <summary>The stand-in has no layout to hold back while the tree changes.</summary>
        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
        }

        /// <summary>The stand-in has no layout, so there is nothing to measure.</summary>
        public void EnsureDocumentMeasuredAndArranged()
        {
        }

        public void UpdateLayout()
        {
        }

        /// <summary>Every start marker of type T, in document order.</summary>
        public IEnumerable<T> GetAnnotationMarkersOfType<T>() where T : AnnotationRangeStart
        {
            return EnumerateChildrenOfType<T>();
        }

        /// <summary>
        /// The ranges of type T that enclose the inline, innermost first. With includeMarkers, a range whose own
        /// start or end marker is the inline counts as enclosing it.
        /// </summary>
        public IEnumerable<T> GetContainingAnnotationRanges<T>(Inline inline, bool includeMarkers) where T : AnnotationRangeStart
        {
            var open = new List<T>();
            if (inline == null) return open;
            foreach (var current in EnumerateChildrenOfType<Inline>())
            {
                if (current == inline)
                {
                    var result = open.Where(s => includeMarkers || s.End != inline).ToList();
                    if (includeMarkers && current is T start) result.Add(start);
                    result.Reverse();
                    return result;
                }
                if (current is T opened) open.Add(opened);
                else if (current is AnnotationRangeEnd end && end.Start is T closed) open.Remove(closed);
            }
            return new List<T>();
        }

        public bool IsInAnnotationRange<T>(Inline inline, bool includeMarkers) where T : AnnotationRangeStart
        {
            return GetContainingAnnotationRanges<T>(inline, includeMarkers).Any();
        }

        /// <summary>
        /// Counts from the tree. Without a layout there are no real pages: each section counts as one page.
        /// </summary>
        public DocumentStatisticsInfo GetStatisticsInfo()
        {
            var text = string.Join(" ", EnumerateChildrenOfType<Span>().Select(s => s.Text));
            return new DocumentStatisticsInfo
            {
                PagesCount = Math.Max(1, Sections.Count),
                ParagraphsCount = EnumerateChildrenOfType<Paragraph>().Count(),
                WordsCount = Regex.Matches(text, @"\w+").Count,
                CharactersCount = EnumerateChildrenOfType<Span>().Sum(s => s.Text?.Length ?? 0)
            };
        }
    }

    public class DocumentStatisticsInfo
    {
        public int PagesCount { get; set; }

        public int WordsCount { get; set; }

        public int CharactersCount { get; set; }

        public int ParagraphsCount { get; set; }
    }

    public class DocumentHistory
    {
        public bool IsEnabled { get; set; } = true;
    }

    public class DocumentProtectionSettings
    {
        public bool EnableDocumentProtection { get; set; }

        public bool Enforce { get; set; }
    }

    public class ListManager
    {
        /// <summary>No list is defined in the stand-in's documents, so there is none to find.</summary>
        public DocumentList GetDocumentListById(int id)
        {
            return null;
        }
    }

    public class DocumentList
    {
        public ListStyle Style { get; }
    }

    public static class RadDocumentDefaultStyles
    {
        internal const string HeadingStylePrefix = "Heading";

        public static string GetHeadingStyleNameByIndex(int index)
        {
            return HeadingStylePrefix + index;
        }
    }

    /// <summary>The user named in the editor's tracked changes and comments.</summary>
    public class UserInfo
    {
        /// <summary>The stand-in tracks no changes and names no authors, so nothing is kept.</summary>
        public UserInfo(string group, string userName, string displayName)
        {
        }
    }

    public static class ClipboardEx
    {
        /// <summary>The stand-in puts no document fragment on the clipboard, so there is none to get.</summary>
        public static DocumentFragment GetDocument()
        {
            return null;
        }
    }
}

namespace Telerik.Windows.Documents.Lists
{
    public enum ListNumberingFormat { BulletGlyph, Decimal, LowerLetter, UpperLetter, LowerRoman, UpperRoman }

    public class ListLevelStyle
    {
        public ListNumberingFormat NumberingFormat { get; }

        public int StartingIndex { get; }
    }

    public class ListStyle
    {
        public List<ListLevelStyle> Levels { get; } = new List<ListLevelStyle>();
    }
}
