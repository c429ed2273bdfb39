/*
 * A WPF user control that opens one work document in a Telerik RadRichTextBox and gives it a
 * ribbon tab, saving and a periodic check of the server lock. The constructor first fills the
 * Telerik composition catalog, so InitializeComponent and the XAML provider lookup can resolve
 * their types. It then points that provider at the document folder and file guid and imports the
 * document. It stops if no DataContext was set; otherwise it builds the editor, tab, comments,
 * defaults and layers, subscribes editor events, starts a two-minute loop and sets LoadSuccess.
 * _needToSave starts true for an editable document; Save, reached from Ctrl+S, DoSave or the
 * ribbon, clears it only when both the document and its meta file are written.
 */
using Galvetix.Base.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using BrireVia.CustomControls;
using BrireVia.Forms;
using BrireVia.WpfExtensions;
using SOLVALIN.xDocControl;
using SYVORA;
using TelvoNex;
using HelpProvider = TelvoNex.HelpProvider;
using TelvoNex.Helpers.Base;
using TelvoNex.SystemInfo;
using TelvoNex.Xaml;
using TelvoNex.Xaml.Layers;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.RibbonView;
using Telerik.Windows.Controls.RichTextBoxUI;
using Telerik.Windows.Controls.RichTextBoxUI.ColorPickers;
using Telerik.Windows.Controls.RichTextBoxUI.Dialogs;
using Telerik.Windows.Documents.FormatProviders;
using Telerik.Windows.Documents.FormatProviders.Html;
using Telerik.Windows.Documents.FormatProviders.Pdf;
using Telerik.Windows.Documents.FormatProviders.Rtf;
using Telerik.Windows.Documents.FormatProviders.Txt;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.Layout;
using Telerik.Windows.Documents.Proofing;

namespace BrireVia.ViewControls
{
    public partial class WorkViewControl : NsUserControlBase, IViewControl
    {
        /// <summary>
        /// Set to the main rich text box near the end of a successful construction.
        /// </summary>
        private RadRichTextBox _lastActiveEditor;
        /// <summary>
        /// Save and RefreshDocumentLockStatus return early while this is null, and TabControl falls
        /// back to a default header.
        /// </summary>
        private xDoc _document;
        /// <summary>
        /// Wraps the document that is in the box when it is created, right after ImportDocument;
        /// DefaultDocumentPageMargins uses it to change the section margins.
        /// </summary>
        private RadDocumentEditor _documentEditor;
        private CustomLayersBuilder _customLayersBuilder;
        private NsXamlFormatProvider _xamlProvider;
        /// <summary>
        /// Each control has one tab. CreateTab adds its groups in call order, so the last item is
        /// the tools group that Ctrl+F12 shows and hides.
        /// </summary>
        private RadRibbonTab _tab = new RadRibbonTab();
        private readonly bool _isReadOnly;
        /// <summary>
        /// Starts as the opposite of _isReadOnly, so an editable document is written on its first
        /// Save even before any edit. Save clears it only after both the document and the meta file
        /// are written.
        /// </summary>
        private bool _needToSave;
        private string _controlId;
        private Dictionary<string, string> _preprocImages = new Dictionary<string, string>();
        private Dictionary<string, string> _postprocImages = new Dictionary<string, string>();
        /// <summary>
        /// Set by JumpToCommentHandler and read later by the Loaded handler it subscribes.
        /// </summary>
        private xDocComment _commentToJumpTo;
        /// <summary>
        /// JumpToCommentHandler searches this list when a comment id is given, so it must be filled
        /// before that call. A null list makes FirstOrDefault throw, and the constructor's general
        /// catch then leaves LoadSuccess false.
        /// </summary>
        private List<xDocComment> _tempComentsList;

        /// <summary>
        /// Created in CreatePeriodicalTasks; cancelling its token ends the delay loop in
        /// DoPeriodicWorkAsync.
        /// </summary>
        private CancellationTokenSource _controlTaskTokenSource;
        
        /// <summary>
        /// The toggle buttons are created once. CreateTab wires them, and as fields they can also
        /// be reached outside CreateTab.
        /// </summary>
        private readonly NsRadRibbonToggleButton _boldBtn = new NsRadRibbonToggleButton();
        private readonly NsRadRibbonToggleButton _italicBtn = new NsRadRibbonToggleButton();
        private readonly NsRadRibbonToggleButton _underlineBtn = new NsRadRibbonToggleButton();
        private readonly NsRadRibbonToggleButton _strikeBtn = new NsRadRibbonToggleButton();
        private readonly HighlightColorPicker _highlightColorBtn = new HighlightColorPicker();
        private readonly HighlightColorPicker _textColorBtn = new HighlightColorPicker();
        private readonly NsRadRibbonToggleButton _l2RBtn = new NsRadRibbonToggleButton();
        private readonly NsRadRibbonToggleButton _r2LBtn = new NsRadRibbonToggleButton();
        private readonly NsRadRibbonToggleButton _alJustifyBtn = new NsRadRibbonToggleButton();
        private readonly NsRadRibbonToggleButton _alRightBtn = new NsRadRibbonToggleButton();
        private readonly NsRadRibbonToggleButton _alCenterBtn = new NsRadRibbonToggleButton();
        private readonly NsRadRibbonToggleButton _alLeftBtn = new NsRadRibbonToggleButton();
        private readonly NsRadRibbonToggleButton _shFormattingBtn = new NsRadRibbonToggleButton();

        /// <summary>
        /// The visible font and size combos get the same font list as the hidden default combos and
        /// size items built from the same data, so a value copied from a default combo finds a
        /// matching entry.
        /// </summary>
        private readonly RadRibbonComboBox _fontComboBox = new RadRibbonComboBox();
        private readonly RadRibbonComboBox _fontSizeComboBox = new RadRibbonComboBox();

        private List<string> _flatTopicItems = new List<string>();
        private List<string> _flatTopicItems2 = new List<string>();

        private int _commentUsedId = -50;
        
        private Dictionary<int, string> _commentTreeExpandBackLog = new Dictionary<int, string>();
        private Dictionary<int, string> vb;

        /// <summary>
        /// Stays false unless the second try block in the constructor reaches its end; any
        /// exception on the way, or an early return, leaves it false.
        /// </summary>
        private bool _loadSuccess { get; set; } = false;
        public bool LoadSuccess
        {
            get{return _loadSuccess;}
        }

        private bool _isStyleChangeInitBySelection;

        /// <summary>
        /// Built from the folder of the executing assembly. For an assembly in folder X, the result
        /// is X\Documents\ followed by the client code.
        /// </summary>
        private string docFolderPath
        {
            get
            {
                var codebase = Assembly.GetExecutingAssembly().Location;
                string localPath = Path.GetDirectoryName(codebase);
                return $"{localPath}\\{"Documents"}\\{NsUserInfo.VcClientCode}";
            }
        }

        private MediaSelectionForm _mediaSelectionWindowOpen;

        /// <summary>
        /// Two separate try blocks: a failure in the first one (providers or XAML) is logged and
        /// construction still goes on to the second block, which sets LoadSuccess only if every
        /// step succeeds.
        /// </summary>
        public WorkViewControl(xDoc document, bool isReadOnly = false, int? jumpToComment = null)
        {
            try
            {
                // Must run before InitializeComponent and before the "xaml" provider lookup below,
                // because both resolve types through the catalog this call replaces.
                LoadFormatProviders();

                InitializeComponent();
            }
            catch (Exception e)
            {
                Log.WriteLog(LogLevel.Error, "WorkViewControl()",$"Error initializing component: {e.Message}");
                _loadSuccess = false;
            }

            try
            {
                _isReadOnly = isReadOnly;
                // An editable document counts as unsaved from the start; a read-only one never
                // needs saving.
                _needToSave = !_isReadOnly;
                _document = document;
                // The cast only holds because NsXamlFormatProvider is registered in the catalog.
                // DocumentDir and DocumentGuid are set here so that ImportDocument, which runs
                // next, already sees them.
                _xamlProvider = (NsXamlFormatProvider) DocumentFormatProvidersManager.GetProviderByExtension("xaml");
                _xamlProvider.DocumentDir = docFolderPath;
                _xamlProvider.DocumentGuid = _document.FileGuid.ToString();

                ImportDocument();
                // ImportDocument sets DataContext only on success; otherwise (e.g. the media download
                // was cancelled) the open ends here and LoadSuccess stays false.
                if (DataContext == null) return;

                // Times the step from layout update to editor creation; the layout is updated
                // before RadDocumentEditor is made over the box's current document.
                GlobalStopwatch.RestartStopwatch();
                radRichTextBox.UpdateEditorLayout();
                _documentEditor = new RadDocumentEditor(radRichTextBox.Document);
                GlobalStopwatch.LogEventTime("Document load into box");
                
                // Order matters. CreateTab fills the font combos and selects the default font and
                // size, which DefaultDocumentLayoutSettings then copies. InitCommentsTab has to
                // run before JumpToCommentHandler searches the comment list.
                CreateTab();
                InitCommentsTab();
                DefaultControllSettings();
                DefaultDocumentLayoutSettings();
                AddDocumentLayers();

                // These handlers are subscribed only after the defaults, margins and layers are
                // applied, so those setup changes raise none of them.
                radRichTextBox.SelectionChanged += radRichTextBox_SelectionChanged;
                radRichTextBox.CurrentEditingStyleChanged += radRichTextBox_CurrentEditingStyleChanged;
                radRichTextBox.Document.CaretPosition.PositionChanged += radRichTextBox_CaretPositionChanged;
                radRichTextBox.DocumentContentChanged += radRichTextBox_DocumentContentChanged;
                radRichTextBox.CommandExecuting += radRichTextBox_CommandExecuting;
                radRichTextBox.CommandExecuted += radRichTextBox_CommandExecuted;
                radRichTextBox.PreviewEditorKeyDown += radRichTextBox_PreviewEditorKeyDown;

                // The vertical scroll bar may not exist until the box is loaded, so its handler is
                // hooked in Loaded.
                radRichTextBox.Loaded += radRichTextBox_Loaded;

                // Lets an application-wide "save all" request reach this control.
                Global.SaveAllUnsavedEvent += Global_SaveAllUnsavedEvent;

                CreatePeriodicalTasks();
                
                AddDebugTools();
                
                _lastActiveEditor = radRichTextBox;

                // A null id schedules nothing; otherwise the focus happens when the box raises
                // Loaded.
                JumpToCommentHandler(jumpToComment);

                HelpProvider.Help.SetKeyword(this, "tekstdok");

                _loadSuccess = true;

                // Subscribed last, after a successful load.
                this.Unloaded += workViewControl_Unloaded;

                // Clean up unused memory if any
                GC.Collect();
            }
            catch (InvalidOperationException e)
            {
                // Both catch blocks log the message with the exception and leave LoadSuccess
                // false.
                Log.WriteLog(LogLevel.Error, "WorkViewControl()",
                    $"{e.Message}", e);
                _loadSuccess = false;
                
            }
            catch (Exception e)
            {
                Log.WriteLog(LogLevel.Error, "WorkViewControl()",
                    $"{e.Message}", e);
                _loadSuccess = false;
            }
        }

        private void AddDebugTools()
        {
            // AddHandler without handledEventsToo, so only key presses that no inner element
            // marked handled reach HandleKeyDownEvent.
            AddHandler(Keyboard.KeyDownEvent, new KeyEventHandler(HandleKeyDownEvent));
        }
        
        private void HandleKeyDownEvent(object sender, KeyEventArgs e)
        {
            // Ctrl+Shift+F12 toggles the XAML source view and the main menu; only Ctrl+F12 without
            // Shift reaches the tools group toggle below.
            if ((e.Key == Key.F12) && ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift))) 
            {
                // A new data provider is made on every toggle, using the control's XAML provider
                // to show the document as XAML text.
                xamlDataProvider = new XamlDataProvider { FormatProvider = (ITextBasedDocumentFormatProvider)_xamlProvider };

                // The XAML view and the main menu are each flipped on their own current state, so
                // they can get out of step if one was changed elsewhere.
                xamlContentContainer.Visibility = xamlContentContainer.Visibility == Visibility.Collapsed
                    ? Visibility.Visible
                    : Visibility.Collapsed;
                radRichTextBoxMainMenu.Visibility = (radRichTextBoxMainMenu.Visibility == Visibility.Collapsed)
                    ? Visibility.Visible : Visibility.Collapsed;
            }
            else if ((e.Key == Key.F12) && ((Keyboard.Modifiers & (ModifierKeys.Control)) == (ModifierKeys.Control)))
            {
                // Only acts when the tab's last item is a RadRibbonGroup, which is the tools group
                // when CreateTab has run.
                if (_tab.Items.GetItemAt(_tab.Items.Count-1) is RadRibbonGroup grp)
                {
                    // Collapsed or Hidden becomes Visible; Visible, or any other value, becomes
                    // Collapsed.
                    switch (grp.Visibility)
                    {
                        case Visibility.Collapsed:{grp.Visibility = Visibility.Visible;}break;
                        case Visibility.Hidden:{grp.Visibility = Visibility.Visible;}break;
                        case Visibility.Visible:{grp.Visibility = Visibility.Collapsed;}break;
                        default:{grp.Visibility = Visibility.Collapsed;}break;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the Telerik composition catalog with a fixed type list. Only the format
        /// providers, mini toolbars, context menu, dictionary and dialogs named here can be found
        /// by the editor afterwards.
        /// </summary>
        private void LoadFormatProviders()
        {
            // Load the specified Telerik IFormatProvider-s
            RadCompositionInitializer.Catalog = new TypeCatalog(new List<Type>
            {
                // Custom XAML format provider
                typeof(NsXamlFormatProvider),
                // RTF format provider
                typeof(RtfFormatProvider),
                // DOCX format provider
                typeof(Telerik.Windows.Documents.FormatProviders.OpenXml.Docx.DocxFormatProvider),
                // PDF format provider
                typeof(PdfFormatProvider),
                // HTML format provider
                typeof(HtmlFormatProvider),
                // TXT format provider
                typeof(TxtFormatProvider),

                // Default Mini ToolBar
                typeof(SelectionMiniToolBar),
                // Default Image Mini ToolBar
                typeof(ImageMiniToolBar),
                // Default Context Menu
                typeof(Telerik.Windows.Controls.RichTextBoxUI.ContextMenu),

                // English (United States) dictionary
                typeof(RadEn_USDictionary),

                // Default Dialogs
                typeof(AddNewBibliographicSourceDialog),
                typeof(ChangeEditingPermissionsDialog),
                typeof(EditCustomDictionaryDialog),
                typeof(FindReplaceDialog),
                typeof(FloatingBlockPropertiesDialog),
                typeof(FontPropertiesDialog),
                typeof(ImageEditorDialog),
                typeof(InsertCaptionDialog),
                typeof(InsertCrossReferenceWindow),
                typeof(InsertDateTimeDialog),
                typeof(InsertTableDialog),
                typeof(InsertTableOfContentsDialog),
                typeof(ManageBibliographicSourcesDialog),
                typeof(ManageBookmarksDialog),
                typeof(ManageStylesDialog),
                typeof(NotesDialog),
                typeof(ProtectDocumentDialog),
                typeof(RadInsertHyperlinkDialog),
                typeof(RadInsertSymbolDialog),
                typeof(RadParagraphPropertiesDialog),
                typeof(SetNumberingValueDialog),
                typeof(SpellCheckingDialog),
                typeof(StyleFormattingPropertiesDialog),
                typeof(TableBordersDialog),
                typeof(TablePropertiesDialog),
                typeof(TabStopsPropertiesDialog),
                typeof(UnprotectDocumentDialog),
                typeof(WatermarkSettingsDialog),
            });

            // RTF provider config
            RtfFormatProvider rtfFormatProvider = (RtfFormatProvider)DocumentFormatProvidersManager.GetProviderByExtension("rtf");
            // Fresh import settings with a font substitution hook are attached to the RTF provider
            // that the catalog supplies.
            RtfImportSettings rtfImportSettings = new RtfImportSettings();
            rtfImportSettings.FontSubstituting += rtfImportSettings_FontSubstituting;
            rtfFormatProvider.ImportSettings = rtfImportSettings;
        }

        /// <summary>
        /// Falls back to "png" for a null image or an empty extension; otherwise the image's own
        /// extension is returned as is.
        /// </summary>
        private string GetImageExtension(ImageInline image)
        {
            if (image == null || image.Extension.IsNullOrEmpty()) return "png";
            return image.Extension;
        }

        private void DefaultControllSettings()
        {
            // Taking Save out of the box's registered commands leaves saving to
            // radRichTextBox_PreviewEditorKeyDown and the ribbon.
            radRichTextBox.RegisteredApplicationCommands.Remove(ApplicationCommands.Save);
            radRichTextBox.IsImageMiniToolBarEnabled = false;
            
            // Default Text Settings
            radRichTextBox.Document.Style.SetPropertyValue(Span.FontFamilyProperty, new System.Windows.Media.FontFamily("Times New Roman"));
            // The size comes from the shared font size table under key "12" and is parsed with the
            // current culture. A missing key throws KeyNotFoundException.
            radRichTextBox.Document.Style.SetPropertyValue(Span.FontSizeProperty,
                double.Parse(TelvoNex.DocumentHelpers.GetDocumentFontSizes()["12"]));

            // A read-only work also disables the topic and comment buttons, not only the editor.
            if (_isReadOnly)
            {
                radRichTextBox.IsReadOnly = true;
                topicAddBtn.IsEnabled = false;
                topicEditBtn.IsEnabled = false;
                topicDeleteBtn.IsEnabled = false;

                commentAddBtn.IsEnabled = false;
                commentEditBtn.IsEnabled = false;
                commentRespondBtn.IsEnabled = false;
                commentDeleteBtn.IsEnabled = false;
            }

            // The hidden default controls report changes to their enabled state through these
            // handlers.
            defaultFontFamily.IsEnabledChanged += defaultFontFamily_IsEnabledChanged;
            defaultFontSize.IsEnabledChanged += defaultFontSize_IsEnabledChanged;
            defaultHighlightColor.IsEnabledChanged += defaultHighlightColor_IsEnabledChanged;
            defaultTextColor.IsEnabledChanged += defaultTextColor_IsEnabledChanged;

            SetSpellCheckingSettings();
        }

        private void SetSpellCheckingSettings()
        {
            // Spell checking is turned off; LoadDictionary is the way to add a dictionary for a
            // culture.
            radRichTextBox.IsSpellCheckingEnabled = false;
        }

        private void LoadDictionary(Stream tdfFileStream, CultureInfo culture)
        {
            Telerik.Windows.Documents.Proofing.RadDictionary dictionary = new Telerik.Windows.Documents.Proofing.RadDictionary();
            // The dictionary reads the given stream and is then registered with the box's spell
            // checker for that one culture.
            dictionary.Load(tdfFileStream);
            radRichTextBox.SpellChecker.AddDictionary(dictionary, culture);
        }

        private void SetTrackChangesSettings()
        {
            // Track changes follows the flag stored on the work document.
            radRichTextBox.IsTrackChangesEnabled = _document.IsTrackChangesEnabled;
        }

        private void AddDocumentLayers()
        {
            // The layers builder gets the document's media path and turns on the bad image,
            // keyword and comment annotation layers; giving it to the box makes the editor use
            // these layers.
            _customLayersBuilder = new CustomLayersBuilder
            {
                DocumentMediaPath = _document.MediaPath,
                BadImagesLayer = true,
                KeywordAnotationLayer = true, 
                CommentAnotationLayer = true,
            };
            radRichTextBox.UILayersBuilder = _customLayersBuilder;
        }

        private void RecreateUi()
        {
            // Does nothing when the box has no active presenter yet, for example before it is
            // shown.
            if (radRichTextBox.ActiveEditorPresenter != null)
            {
                radRichTextBox.ActiveEditorPresenter.RecreateUI();
                radRichTextBox.UpdateEditorLayout();
            }
        }
        
        public void DoSave()
        { 
            // The result of Save is ignored here.
            Save();
        }
        
        private void radRichTextBox_PreviewEditorKeyDown(object sender, PreviewEditorKeyEventArgs e)
        {
            // Either Ctrl key with S saves from inside the editor.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                switch (e.Key)
                {
                    case Key.S:
                        Save();
                        // Stops the box's own Ctrl+S handling after saving; any other key with
                        // Ctrl passes through unchanged.
                        e.SuppressDefaultAction = true;
                        break;
                }
            }
        }

        private void rtfImportSettings_FontSubstituting(object sender, FontSubstitutingEventArgs e)
        {
            // Strips " Baltic" from the font name, so "Arial Baltic" is replaced by "Arial". A
            // name containing "Baltic" without a leading space has no match, so the same name
            // comes back.
            if (e.OriginalFontName.Contains("Baltic"))
            {
                e.SubstitutionFontFamily = new FontFamily(e.OriginalFontName.Replace(" Baltic", ""));
            }
        }

        /// <summary>
        ///     Set default document settings. Page margins, and page selector statistics.
        /// </summary>
        private void DefaultDocumentLayoutSettings()
        {
            DefaultDocumentPageMargins();
            DefaultDocumentFormatingButtonValues();
            SetDocumentPageStatistics();
        }

        private void DefaultDocumentPageMargins()
        {
            // A uniform 48 on every side, which is half an inch at 96 device-independent units per
            // inch. Both the page margin and the actual margin get this value.
            Padding pageMargin = new Padding(48);
            _documentEditor.ChangeSectionPageMargin(pageMargin);
            _documentEditor.ChangeSectionActualPageMargin(pageMargin);
        }

        private void DefaultDocumentFormatingButtonValues()
        {
            _fontComboBox.SelectedValue = defaultFontFamily.SelectedValue;
            // With no default size selected the tag is null, TryParse fails and fontSize stays 0;
            // 0 is then passed to the tag lookup.
            string fontSizeTag = defaultFontSize.SelectedValue != null
                ? ((RadRibbonComboBoxItem)(defaultFontSize.SelectedValue)).Tag.ToString()
                : null;
            double.TryParse(fontSizeTag, out var fontSize);
            _fontSizeComboBox.SelectedValue = GetFontSizeRadRibbonComboBoxItemByTag(fontSize);
            _highlightColorBtn.SelectedColor = defaultHighlightColor.SelectedColor;
            _textColorBtn.SelectedColor = defaultTextColor.SelectedColor;
        }

        private void SetDocumentPageStatistics()
        {
            // Shows the current visible page and the total page count at the time of the call.
            int currentVisiblePageVal = radRichTextBox.CurrentVisiblePage;
            int pageCountVal = radRichTextBox.GetStatisticsInfo().PagesCount;
            pagesStatisticsLabel.Content = $"Page {currentVisiblePageVal} of {pageCountVal}";
        }

        private void JumpToCommentHandler(int? jumpToComment)
        {
            if (jumpToComment != null)
            {
                // The comment id is compared with the int? argument, so only an exact id match
                // is found. If nothing matches, no jump is scheduled.
                var tempComment = _tempComentsList.FirstOrDefault(c => c.Id == jumpToComment);

                if (tempComment != null)
                {
                    // The focus waits for the box's Loaded event, because layout and scrolling are
                    // not ready during construction.
                    _commentToJumpTo = tempComment;
                    radRichTextBox.Loaded += OnDocumentLoadedFocusComment;
                }
            }
        }
        
        private void radRichTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Only hooked when the template has created a scroll bar.
            if (radRichTextBox.VerticalScrollBar != null)
                radRichTextBox.VerticalScrollBar.ValueChanged += radRichTextBox_VerticalScrollBar_ValueChanged;
        }

        private void CreatePeriodicalTasks()
        {
            _controlTaskTokenSource = new CancellationTokenSource();
            // Starts the loop without awaiting it; cancelling _controlTaskTokenSource stops it.
            DoPeriodicWorkAsync(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(2));
        }

        /// <summary>
        /// Each pass waits for the interval, two minutes as called here, and then checks the lock.
        /// Started from the UI thread, each await resumes there, so RefreshDocumentLockStatus can
        /// touch the UI.
        /// </summary>
        private async Task DoPeriodicWorkAsync(TimeSpan dueTime, TimeSpan interval)
        {
            while (true)
            {
                // When the token is cancelled, Task.Delay throws TaskCanceledException, which ends
                // the loop and faults the unobserved task.
                await Task.Delay(interval, _controlTaskTokenSource.Token);
                
                RefreshDocumentLockStatus();
            }
        }
        
        public string ControlId
        {
            get => _controlId;
            // The id is copied into the tab's Tag, so the tab can be matched to its control.
            set
            {
                _controlId = value;
                _tab.Tag = value;
            }
        }

        public RadRibbonTab TabControl
        {
            get
            {
                // The header is rebuilt on every get; a read-only work gets the suffix appended
                // straight after its title, with no space.
                _tab.Header = _document != null ? _document.Title : "[Naujas darbas]";
                if (_isReadOnly)
                    _tab.Header = _tab.Header + "(tik skaitymas)";

                return _tab;
            }
        }

        public bool NeedToSave
        {
            get { return _needToSave; }
        }

        private void UpdateSavingLabel(string txt)
        {
            // The label is set through its dispatcher from a pool thread, so the new text may
            // appear after this method returns; Refresh runs on the calling thread right away.
            Task.Run(() =>
            {
                savingLabel.Dispatcher.Invoke(() =>
                {
                    savingLabel.Content = txt;
                });
            });

            savingLabel.Refresh();
        }

        /// <summary>
        /// Builds the work's ribbon tab and wires its buttons. Editing groups are disabled for a
        /// read-only work, and the buttons that need the server while offline. The last group
        /// (tools) starts hidden; Ctrl+F12 shows it (HandleKeyDownEvent).
        /// </summary>
        private void CreateTab()
        {
            // A button with an image becomes large and takes a hover image and a normal image with
            // "_" added to the name: "Media/ikelti" gives ikelti.png for hover and ikelti_.png for
            // normal. Without an image the button is medium.
            NsRadRibbonButton ActionButton(string text, string toolTip, RoutedEventHandler click, string image = null, bool enabled = true)
            {
                var btn = new NsRadRibbonButton { Text = text, ToolTip = toolTip, Size = image != null ? ButtonSize.Large : ButtonSize.Medium, IsEnabled = enabled };
                if (image != null)
                {
                    btn.HoverLargeImage = new BitmapImage(new Uri($"/BrireVia;component/Images/Theme/{image}.png", UriKind.Relative));
                    btn.LargeImage = new BitmapImage(new Uri($"/BrireVia;component/Images/Theme/{image}_.png", UriKind.Relative));
                }
                btn.Click += click;
                return btn;
            }
            UIElement Toggle(NsRadRibbonToggleButton btn, string text, string toolTip, Action action)
            {
                btn.Text = text;
                btn.ToolTip = toolTip;
                btn.Size = ButtonSize.Medium;
                // Each toggle runs its action and then gives focus back to the editor, so typing
                // goes on at the caret.
                btn.Click += (s, e) => { action(); radRichTextBox.Focus(); };
                return btn;
            }
            RadRibbonGroup Group(string header, params UIElement[] items)
            {
                var group = new RadRibbonGroup { Header = header };
                foreach (var item in items)
                    group.Items.Add(item);
                // Groups are added to _tab in call order; this order puts the tools group last.
                _tab.Items.Add(group);
                return group;
            }

            // Read once when the tab is built; the server buttons keep this enabled state
            // afterwards.
            bool online = !Global.IsOffline;
            Group("Veiksmai",
                ActionButton("Saugoti", "Išsaugoti dokumentą kompiuteryje", saveBtn_Click, "WorkTest/saugoti", !_isReadOnly),
                ActionButton("Įkelti į serverį", "Išsaugoti dokumentą ir įkelti naują jo versiją į serverį", uploadBtn_Click, "Media/ikelti", online && !_isReadOnly),
                ActionButton("WEB peržiūra", "Dokumento peržiūra naršyklėje", webPreviewBtn_Click, "WorkDoc/web_preview", online),
                ActionButton("Uždaryti", "Uždaryti dokumentą, pasirenkant jo išsaugojimo variantą", closeBtn_Click, "Media/uzdaryti"));

            // Font and size lists are shared with the hidden default controls, which keep the
            // document's default values (DefaultDocumentFormatingButtonValues).
            var fonts = Fonts.SystemFontFamilies.OrderBy(f => f.Source).Select(f => new FontFamilyInfo(f.Source, f)).ToList();
            // Both combos share the same sorted list, show the display name and select by the font
            // source name.
            foreach (var combo in new[] { defaultFontFamily, _fontComboBox })
            {
                combo.ItemsSource = fonts;
                combo.DisplayMemberPath = "DisplayName";
                combo.SelectedValuePath = "Source";
            }
            defaultFontFamily.SelectedValue = "Times New Roman";
            // Each size pair becomes an item in both combos, with the key as the shown text and
            // the value as Tag.
            foreach (var size in DocumentHelpers.GetDocumentFontSizes())
            {
                defaultFontSize.Items.Add(new RadRibbonComboBoxItem { Content = size.Key, Tag = size.Value });
                _fontSizeComboBox.Items.Add(new RadRibbonComboBoxItem { Content = size.Key, Tag = size.Value });
            }
            // First throws if the size table has no "12" key.
            defaultFontSize.SelectedItem = defaultFontSize.Items.Cast<RadRibbonComboBoxItem>().First(i => (string)i.Content == "12");
            _fontComboBox.Width = 150;
            _fontSizeComboBox.Width = 50;
            _fontSizeComboBox.IsEditable = true;
            // Editable together with read-only shows the selected size as text without letting the
            // user type a new one.
            _fontSizeComboBox.IsReadOnly = true;
            _fontComboBox.DropDownClosed += fontComboBox_DropDownClosed;
            _fontSizeComboBox.DropDownClosed += fontSizeComboBox_DropDownClosed;
            _highlightColorBtn.ToolTip = "Teksto žymėjimo spalva";
            _highlightColorBtn.Click += highlightColor_Click;
            _highlightColorBtn.DropDownClosed += highlightColor_DropDownClosed;
            _textColorBtn.ToolTip = "Teksto spalva";
            _textColorBtn.Click += textColor_Click;
            _textColorBtn.DropDownClosed += textColor_DropDownClosed;
            // The whole font group is disabled for a read-only work.
            Group("Šriftas", _fontComboBox, _fontSizeComboBox,
                Toggle(_boldBtn, "B", "Paryškintas", radRichTextBox.ToggleBold),
                Toggle(_italicBtn, "I", "Pasviręs", radRichTextBox.ToggleItalic),
                Toggle(_underlineBtn, "U", "Pabrauktas", radRichTextBox.ToggleUnderline),
                Toggle(_strikeBtn, "S", "Perbrauktas", radRichTextBox.ToggleStrikethrough),
                _highlightColorBtn, _textColorBtn).IsEnabled = !_isReadOnly;

            Group("Pastraipa",
                Toggle(_alLeftBtn, "Kairė", "Lygiuoti pagal kairę", () => radRichTextBox.ChangeTextAlignment(RadTextAlignment.Left)),
                Toggle(_alCenterBtn, "Centras", "Centruoti", () => radRichTextBox.ChangeTextAlignment(RadTextAlignment.Center)),
                Toggle(_alRightBtn, "Dešinė", "Lygiuoti pagal dešinę", () => radRichTextBox.ChangeTextAlignment(RadTextAlignment.Right)),
                Toggle(_alJustifyBtn, "Abu kraštai", "Lygiuoti pagal abu kraštus", () => radRichTextBox.ChangeTextAlignment(RadTextAlignment.Justify)),
                Toggle(_l2RBtn, "Iš kairės", "Tekstas iš kairės į dešinę", () => radRichTextBox.ChangeParagraphFlowDirection(FlowDirection.LeftToRight)),
                Toggle(_r2LBtn, "Iš dešinės", "Tekstas iš dešinės į kairę", () => radRichTextBox.ChangeParagraphFlowDirection(FlowDirection.RightToLeft)),
                Toggle(_shFormattingBtn, "¶", "Rodyti formatavimo ženklus", () => radRichTextBox.ShowFormattingSymbols = _shFormattingBtn.IsChecked == true)).IsEnabled = !_isReadOnly;

            // The media buttons need the server and are disabled offline; the whole insert group
            // is disabled for a read-only work.
            Group("Įterpti",
                ActionButton("Media", "Įterpti paveikslėlį, audio ar video iš galerijos", insertImgBtn_Click, enabled: online),
                ActionButton("Susieti su audio/video", "Pakeisti pasirinkto audio ar video peržiūros paveikslėlį", linkImageToAVBtn_Click, enabled: online),
                ActionButton("Media info", "Redaguoti pasirinktos media meta duomenis", editMediaMetaBtn_Click, enabled: online),
                ActionButton("Išnaša", "Įterpti išnašą", footnoteBtn_Click),
                ActionButton("Žymė", "Įterpti žymę", addBookmarkBtn_Click),
                ActionButton("Trinti žymę", "Pašalinti pažymėtas žymes", deleteBookmarkBtn_Click),
                ActionButton("Raktažodis", "Pažymėti raktažodį", keywordAddBtn_Click),
                ActionButton("Trinti raktažodį", "Pašalinti raktažodį ties žymekliu", keywordDelBtn_Click),
                ActionButton("Skyriaus lūžis", "Įterpti skyriaus lūžį", insertSecBreakBtn_Click),
                ActionButton("Lapo orientacija", "Keisti skyriaus lapo orientaciją", landscapeBtn_Click),
                ActionButton("Importuoti Word", "Įterpti Word dokumentą ties žymekliu", ImportWordBtnOnClick)).IsEnabled = !_isReadOnly;

            Group("Rodinys",
                ActionButton("Turinys", "Rodyti / slėpti temų medį", contentBtn_Click),
                ActionButton("Komentarai", "Rodyti / slėpti komentarus", commentsBtn_Click),
                ActionButton("Anotacijos", "Rodyti / slėpti komentarų ir raktažodžių žymėjimą", showAnnotationsBtn_Click),
                ActionButton("Originalas", "Atidaryti pasirinktos media originalą", showOriginBtn_Click, enabled: online));

            // The tools group starts collapsed; Ctrl+F12 in HandleKeyDownEvent toggles it.
            Group("Įrankiai",
                ActionButton("Blogi paveikslėliai", "Rodyti / slėpti netinkamų paveikslėlių žymėjimą", showBadImagesBtn_Click),
                ActionButton("Išvalyti pakeitimus", "Pašalinti sekamus pakeitimus", ClearTrackChangesBtnOnClick, enabled: !_isReadOnly)).Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Writes the document and its meta file when there are unsaved changes or when forced (the
        /// upload forces it after rewriting image tags). Runs on the calling thread and returns the
        /// finished task, so callers read .Result on the UI thread. A closed control saves nothing.
        /// </summary>
        private Task<bool> Save(bool forceSave = false)
        {
            // Returns true without writing when there is no document, or when nothing changed and
            // no save was forced.
            if (_document == null || (!_needToSave && !forceSave))
                return Task.FromResult(true);

            UpdateSavingLabel("Saugoma...");
            // The meta file is written only after the document itself; a meta failure is logged
            // and the result becomes false, and _needToSave stays set so a later Save tries again.
            bool saved = SaveDocument();
            if (saved)
            {
                try
                {
                    SaveMeta();
                    _needToSave = false;
                }
                catch (Exception e)
                {
                    Log.WriteLog(LogLevel.Error, "WorkViewControl.Save()", "Error on saving meta", e);
                    saved = false;
                }
            }
            // Runs whether or not the save succeeded.
            ResetSavingLabel();
            return Task.FromResult(saved);
        }

        /// <summary>
        /// Runs every two minutes (DoPeriodicWorkAsync): reads the part's lock on the server and
        /// tells on the saving label when the part is no longer locked by this user.
        /// </summary>
        private void RefreshDocumentLockStatus()
        {
            // Skipped offline and when there is no document.
            if (_document == null || Global.IsOffline)
                return;
            try
            {
                // Opens a new context for each check. A warning is shown only when the part exists
                // and is locked by another id or by nobody; the warning is not cleared here if the
                // lock returns.
                var part = new SmartDbContext().PriemoneParts.FirstOrDefault(t => t.ID == _document.PartId);
                if (part != null && part.LockedBy != NsUserInfo.Id)
                    UpdateSavingLabel("Dėmesio: dokumentas serveryje nebėra užrakintas Jūsų vardu");
            }
            catch (Exception e)
            {
                // Errors are only logged, so a failed check does not stop the periodic loop.
                Log.WriteLog(LogLevel.Error, "WorkViewControl.RefreshDocumentLockStatus()", e.Message, e);
            }
        }
    }
}
