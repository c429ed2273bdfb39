// Stand-in for Telerik UI for WPF (rich text box), written from this program's callers:
// only the members 002 and 007 use; not the vendor's code. The control holds and edits its document
// tree and runs its UI layers, but draws no text: there is no layout or rendering engine.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Composition.ReflectionModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Documents.FormatProviders;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.Model.Notes;
using Telerik.Windows.Documents.Proofing;
using Telerik.Windows.Documents.RichTextBoxCommands;
using Telerik.Windows.Documents.UI;
using Telerik.Windows.Documents.UI.Extensibility;
using Telerik.Windows.Documents.UI.Layers;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
    public class RadRichTextBox : Control, IDocumentEditorPresenterContainer, IUILayerContainer
    {
        private RadDocument _document;
        private RadDocumentEditor _editor;
        private UILayersBuilder _uiLayersBuilder;

        public RadRichTextBox()
        {
            ActiveEditorPresenter = new DocumentPresenter(this);
            Document = new RadDocument();
        }

        public RadDocument Document
        {
            get { return _document; }
            set
            {
                _document = value;
                OnDocumentChanged();
            }
        }

        /// <summary>
        /// In this stub the flag is only stored, and no key handler or editing method checks it,
        /// unlike Telerik's control, where it stops the user from editing the document.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Only stored here: nothing checks spelling or marks words, unlike Telerik's control,
        /// which underlines misspelled words while the flag is on.
        /// </summary>
        public bool IsSpellCheckingEnabled { get; set; }

        public bool IsImageMiniToolBarEnabled { get; set; }

        public bool DocumentInheritsDefaultStyleSettings { get; set; }

        public bool IsTrackChangesEnabled
        {
            get { return Document.IsTrackChangesEnabled; }
            set { Document.IsTrackChangesEnabled = value; }
        }

        public UserInfo CurrentUser { get; set; }

        /// <summary>The editor that has the focus; the stand-in has no note editors, so it is always this box.</summary>
        public RadRichTextBox ActiveDocumentEditor => this;

        public DocumentPresenter ActiveEditorPresenter { get; }

        /// <summary>The stand-in lays out no pages and shows the whole document as its first page.</summary>
        public int CurrentVisiblePage => 1;

        /// <summary>The scroll bar of the control's template; the stand-in has no template, so none.</summary>
        public ScrollBar VerticalScrollBar => null;

        /// <summary>The application commands the editor handles itself; the stand-in handles none.</summary>
        public List<RoutedUICommand> RegisteredApplicationCommands { get; } = new List<RoutedUICommand>();

        public SpellChecker SpellChecker { get; } = new SpellChecker();

        public UILayerCollection UILayers { get; private set; } = new UILayerCollection();

        public UILayersBuilder UILayersBuilder
        {
            get { return _uiLayersBuilder; }
            set
            {
                _uiLayersBuilder = value;
                UILayers = new UILayerCollection();
                value?.BuildUILayers(this);
                foreach (var layer in UILayers.OfType<DecorationUILayerBase>())
                    layer.Document = Document;
            }
        }

        /// <summary>The style at the caret: the caret span's font and its paragraph's alignment.</summary>
        public StyleDefinition CurrentEditingStyle
        {
            get
            {
                var style = new StyleDefinition();
                var inline = Document.CaretPosition.GetCurrentInline();
                var span = inline as Span;
                style.SpanProperties.FontFamily = span?.FontFamily ?? Document.Style.SpanProperties.FontFamily ?? FontFamily;
                style.SpanProperties.FontSize = span != null && span.FontSize > 0 ? span.FontSize
                    : Document.Style.SpanProperties.FontSize > 0 ? Document.Style.SpanProperties.FontSize : FontSize;
                if (span != null)
                {
                    style.SpanProperties.FontStyle = span.FontStyle;
                    style.SpanProperties.FontWeight = span.FontWeight;
                    style.SpanProperties.Strikethrough = span.Strikethrough;
                }
                if (inline?.Parent is Paragraph paragraph)
                {
                    style.ParagraphProperties.TextAlignment = paragraph.TextAlignment;
                    style.ParagraphProperties.FlowDirection = paragraph.FlowDirection;
                }
                return style;
            }
        }

        public event EventHandler DocumentContentChanged;

        /// <summary>
        /// This stub never raises this event, nor CurrentEditingStyleChanged below, unlike
        /// Telerik's control, which raises them when the selection or the style at the caret
        /// changes.
        /// </summary>
        public event EventHandler SelectionChanged;

        public event EventHandler CurrentEditingStyleChanged;

        /// <summary>
        /// This stub never raises CommandExecuting or CommandExecuted, as its editing methods run
        /// no commands, unlike Telerik's control, which raises them around each command it
        /// executes.
        /// </summary>
        public event EventHandler<CommandExecutingEventArgs> CommandExecuting;

        public event EventHandler<CommandExecutedEventArgs> CommandExecuted;

        public event EventHandler<PreviewEditorKeyEventArgs> PreviewEditorKeyDown;

        /// <summary>
        /// This stub never raises this event, as ActiveDocumentEditor is always this box, unlike
        /// Telerik's control, which raises it when editing moves into a header, footer or note.
        /// </summary>
        public event EventHandler<ActiveDocumentEditorChangedEventArgs> ActiveDocumentEditorChanged;

        private void OnDocumentChanged()
        {
            _editor = new RadDocumentEditor(Document ?? new RadDocument());
            foreach (var layer in UILayers.OfType<DecorationUILayerBase>())
                layer.Document = Document;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            var args = new PreviewEditorKeyEventArgs(e.Key);
            PreviewEditorKeyDown?.Invoke(this, args);
            if (args.SuppressDefaultAction) e.Handled = true;
            base.OnPreviewKeyDown(e);
        }

        /// <summary>Lets every decoration layer draw again.</summary>
        public void UpdateEditorLayout()
        {
            foreach (var layer in UILayers.OfType<DecorationUILayerBase>())
                layer.UpdateViewPort(new UILayerUpdateContext(ActiveEditorPresenter));
        }

        public DocumentStatisticsInfo GetStatisticsInfo()
        {
            return Document.GetStatisticsInfo();
        }

        private IEnumerable<Span> SelectedSpans()
        {
            return Document.Selection.Pieces().Select(p => p.Item1).OfType<Span>().ToList();
        }

        private void ChangeSpans(Action<Span> change, Action<SpanProperties> changeDefault)
        {
            var spans = SelectedSpans().ToList();
            if (spans.Count == 0)
                changeDefault(Document.Style.SpanProperties);
            spans.ForEach(change);
            OnContentChanged();
        }

        public void ChangeFontFamily(FontFamily fontFamily)
        {
            ChangeSpans(s => s.FontFamily = fontFamily, p => p.FontFamily = fontFamily);
        }

        public void ChangeFontSize(double fontSize)
        {
            ChangeSpans(s => s.FontSize = fontSize, p => p.FontSize = fontSize);
        }

        public void ChangeTextForeColor(Color color)
        {
            ChangeSpans(s => s.ForeColor = color, p => { });
        }

        public void ChangeTextHighlightColor(Color color)
        {
            ChangeSpans(s => s.HighlightColor = color, p => { });
        }

        public void ToggleBold()
        {
            var bold = SelectedSpans().All(x => x.FontWeight == FontWeights.Bold) ? FontWeights.Normal : FontWeights.Bold;
            ChangeSpans(s => s.FontWeight = bold, p => p.FontWeight = bold);
        }

        public void ToggleItalic()
        {
            var italic = SelectedSpans().All(x => x.FontStyle == FontStyles.Italic) ? FontStyles.Normal : FontStyles.Italic;
            ChangeSpans(s => s.FontStyle = italic, p => p.FontStyle = italic);
        }

        public void ToggleUnderline()
        {
            var underline = !SelectedSpans().All(x => x.Underline);
            ChangeSpans(s => s.Underline = underline, p => { });
        }

        public void ToggleStrikethrough()
        {
            var strike = !SelectedSpans().All(x => x.Strikethrough);
            ChangeSpans(s => s.Strikethrough = strike, p => p.Strikethrough = strike);
        }

        /// <summary>The paragraphs the selection touches, or the caret's paragraph when nothing is selected.</summary>
        private List<Paragraph> SelectedParagraphs()
        {
            var paragraphs = Document.Selection.Pieces().Select(p => p.Item1.Parent).OfType<Paragraph>().Distinct().ToList();
            if (paragraphs.Count == 0 && Document.CaretPosition.GetCurrentInline()?.Parent is Paragraph caretParagraph)
                paragraphs.Add(caretParagraph);
            return paragraphs;
        }

        public void ChangeTextAlignment(RadTextAlignment alignment)
        {
            SelectedParagraphs().ForEach(p => p.TextAlignment = alignment);
            OnContentChanged();
        }

        public void ChangeParagraphFlowDirection(FlowDirection flowDirection)
        {
            SelectedParagraphs().ForEach(p => p.FlowDirection = flowDirection);
            OnContentChanged();
        }

        /// <summary>Whether paragraph marks and tabs are shown; the stand-in draws no text, so it only keeps the choice.</summary>
        public bool ShowFormattingSymbols { get; set; }

        public void ChangeSectionPageOrientation(PageOrientation orientation)
        {
            var section = Document.CaretPosition.GetCurrentSectionBox().AssociatedSection;
            if (section != null) section.PageOrientation = orientation;
            OnContentChanged();
        }

        public void InsertInline(Inline inline)
        {
            _editor.InsertAt(Document.CaretPosition, inline);
            OnContentChanged();
        }

        public void InsertImage(Stream stream, string extension)
        {
            InsertInline(new ImageInline(stream) { Extension = extension?.TrimStart('.') });
        }

        public void InsertFragment(DocumentFragment fragment)
        {
            _editor.InsertFragment(fragment);
            OnContentChanged();
        }

        /// <summary>Inserts a footnote at the caret, with an empty note text.</summary>
        public void InsertFootnote()
        {
            var body = new RadDocument();
            var section = new Section();
            body.Sections.Add(section);
            section.Blocks.Add(new Paragraph());
            var start = new FootnoteRangeStart { Note = new Note { Body = body } };
            var end = new FootnoteRangeEnd();
            end.PairWithStart(start);
            _editor.InsertAt(Document.CaretPosition, start, end);
            OnContentChanged();
        }

        /// <summary>Starts a new section after the caret's section, holding one empty paragraph.</summary>
        public void InsertSectionBreak()
        {
            var current = Document.CaretPosition.GetCurrentSectionBox().AssociatedSection;
            var section = new Section();
            section.Blocks.Add(new Paragraph());
            if (current == null) Document.Sections.Add(section);
            else Document.Sections.AddAfter(current, section);
            OnContentChanged();
        }

        private void OnContentChanged()
        {
            DocumentContentChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class PreviewEditorKeyEventArgs : EventArgs
    {
        internal PreviewEditorKeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; }

        /// <summary>Set to keep the editor from handling the key itself.</summary>
        public bool SuppressDefaultAction { get; set; }
    }

    /// <summary>Shows a rich text box's document as text through a text-based format provider.</summary>
    public class XamlDataProvider : FrameworkElement
    {
        public static readonly DependencyProperty RichTextBoxProperty = DependencyProperty.Register(
            nameof(RichTextBox), typeof(RadRichTextBox), typeof(XamlDataProvider), new PropertyMetadata(null, (d, e) => ((XamlDataProvider)d).Refresh()));

        public static readonly DependencyProperty XamlProperty = DependencyProperty.Register(
            nameof(Xaml), typeof(string), typeof(XamlDataProvider),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((XamlDataProvider)d).OnXamlChanged()));

        private ITextBasedDocumentFormatProvider _formatProvider;
        private bool _refreshing;

        public ITextBasedDocumentFormatProvider FormatProvider
        {
            get { return _formatProvider; }
            set
            {
                _formatProvider = value;
                Refresh();
            }
        }

        public RadRichTextBox RichTextBox
        {
            get { return (RadRichTextBox)GetValue(RichTextBoxProperty); }
            set { SetValue(RichTextBoxProperty, value); }
        }

        public string Xaml
        {
            get { return (string)GetValue(XamlProperty); }
            set { SetValue(XamlProperty, value); }
        }

        private void Refresh()
        {
            if (FormatProvider == null || RichTextBox?.Document == null) return;
            _refreshing = true;
            try
            {
                Xaml = FormatProvider.Export(RichTextBox.Document);
            }
            finally
            {
                _refreshing = false;
            }
        }

        /// <summary>Text written into Xaml (for example from a bound text box) becomes the rich text box's document.</summary>
        private void OnXamlChanged()
        {
            if (!_refreshing && FormatProvider != null && RichTextBox != null && Xaml != null)
                RichTextBox.Document = FormatProvider.Import(Xaml);
        }
    }

    /// <summary>The MEF catalog of the rich text box's parts; the format providers in it become available by extension.</summary>
    public static class RadCompositionInitializer
    {
        private static ComposablePartCatalog _catalog;

        public static ComposablePartCatalog Catalog
        {
            get { return _catalog; }
            set
            {
                _catalog = value;
                if (value == null) return;
                foreach (var part in value.Parts)
                {
                    var type = ReflectionModelServices.GetPartType(part).Value;
                    if (typeof(DocumentFormatProviderBase).IsAssignableFrom(type) && !type.IsAbstract)
                        DocumentFormatProvidersManager.RegisterFormatProvider((DocumentFormatProviderBase)Activator.CreateInstance(type));
                }
            }
        }
    }
}
