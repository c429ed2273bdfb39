/*
 * Connects the ribbon formatting controls to the rich text editor: footnote and bookmark buttons,
 * font family and size combos, highlight and text colour pickers, toggle and alignment buttons,
 * and linking a picture to an audio or video element. Each underscored ribbon control has a
 * default counterpart (defaultFontFamily, defaultFontSize, defaultHighlightColor,
 * defaultTextColor) and copies its IsEnabled state; dropdown handlers also write the chosen value
 * back to that counterpart. The flag _isStyleChangeInitBySelection is set to false only when the
 * user picks a font or size from a dropdown, so the next selection-change sync leaves the combo
 * alone. Each selection-change and caret-change sync then sets it back to true. Caret and
 * selection events from the editor are routed to the font family and size sync methods, which read
 * the current span style and the selected layout boxes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using SOLVALIN;
using SOLVALIN.xDocControl;
using SYVORA;
using Galvetix.Telerik.Extensions.Extensions;
using TelvoNex;
using TelvoNex.Helpers.Base;
using BrireVia.Forms;
using Galvetix.Base.Utils;
using Galvetix.Telerik.Extensions.DataObjects;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.Layout;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.RichTextBoxCommands;
using Telerik.Windows.Documents.UI.TextDecorations.DecorationProviders;

namespace BrireVia.ViewControls
{
    /// <summary>
    /// Interaction logic for WorkViewControl.xaml
    /// </summary>
    public partial class WorkViewControl : NsUserControlBase, IViewControl
    {
        #region radRichTextBox

        private void footnoteBtn_Click(object sender, RoutedEventArgs e)
        {
            // The selection is adjusted before the footnote is inserted, so the insert acts on the
            // adjusted selection and not the raw one.
            this.radRichTextBox.Document.FixSelectionToWholeWords();

            this.radRichTextBox.InsertFootnote();
        }

        private void noteBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void addBookmarkBtn_Click(object sender, RoutedEventArgs e)
        {
            // The selection is adjusted first so the text read below, and the bookmark placed,
            // follow the adjusted range.
            this.radRichTextBox.Document.FixSelectionToWholeWords();

            var selectedText = this.radRichTextBox.Document.Selection.GetSelectedText();

            // Bookmark names always carry a fresh GUID, so bookmarking the same word twice still
            // gives distinct names. With no text the name is the bare GUID; with "Intro" selected
            // it is "Intro_" followed by a GUID.
            if (selectedText.IsNullOrEmpty())
            {
                this._documentEditor.InsertBookmark(Guid.NewGuid().ToString());
            }
            else //There is choosen text
            {
                this._documentEditor.InsertBookmark(selectedText + "_" + Guid.NewGuid());
            }
        }

        private void deleteBookmarkBtn_Click(object sender, RoutedEventArgs e)
        {
            this.radRichTextBox.Document.FixSelectionToWholeWords();

            // ToList collects every bookmark start in the selection before any is deleted, so the
            // deletions do not run while the selection's markers are still being enumerated.
            var bookmarks = this.radRichTextBox.Document.Selection.GetAnnotationMarkersOfType<BookmarkRangeStart>().ToList();		
            foreach (var bookmark in bookmarks)
            {
                this._documentEditor.DeleteBookmark(bookmark);
            }
        }

        #endregion radRichTextBox

        #region fontComboBox

        /// <summary>
        /// Each of these IsEnabledChanged handlers keeps a ribbon control enabled exactly when its
        /// default counterpart is enabled.
        /// </summary>
        private void defaultFontFamily_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this._fontComboBox.IsEnabled = this.defaultFontFamily.IsEnabled;
        }

        /// <summary>
        /// Returns the font family shared by the whole selection, or null when the selection is
        /// mixed. It starts from the current editing style's span family and checks each selected
        /// layout box whose inline is a Span. With no selection or no spans, the editing style's
        /// family is returned.
        /// </summary>
        private string GetCurrentFontFamily()
        {
            // FontFamily of Span
            string fontFamily = this.radRichTextBox.CurrentEditingStyle.SpanProperties.FontFamily.Source;

            // Check if selected wordBoxes have other sourceStyle fontFamily
            var selectedBoxes = this.radRichTextBox.Document.Selection.GetSelectedBoxes();
            foreach (InlineLayoutBox tmpBox in selectedBoxes)
            {
                var span = tmpBox.AssociatedInline as Span;
                if (span == null)
                    continue;

                // A single span in a different family is enough to treat the selection as mixed.
                if (span.FontFamily.Source != fontFamily)
                {
                    return null;
                }
            }

            return fontFamily;
        }

        private void fontComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // Nothing happens if the dropdown closed with no selection.
            if (this._fontComboBox.SelectedValue == null)
                return;

            string tmpString = this._fontComboBox.SelectedValue.ToString();
            // The font is applied only when the selected value equals the Source of a
            // FontFamilyInfo item in the list. Values that match no item are ignored.
            foreach (object tmpObject in this._fontComboBox.Items)
            {
                FontFamilyInfo tmpItem = tmpObject as FontFamilyInfo;
                if (tmpItem == null)
                    continue;

                if (tmpItem.Source != tmpString)
                    continue;

                // Used selecting when user made selection
                this._isStyleChangeInitBySelection = false;

                this.defaultFontFamily.SelectedValue = this._fontComboBox.SelectedValue;
                this.radRichTextBox.ChangeFontFamily(new FontFamily(this._fontComboBox.SelectedValue.ToString()));
                // Focus goes back to the editor so typing continues in the document and not in the
                // ribbon.
                this.radRichTextBox.Focus();
                break;
            }
        }

        /// <summary>
        /// After a selection change, the combo is reset to the default family's value only when the
        /// flag is set and the detected family differs from the combo's value. A null detected
        /// family and a null combo count as equal. The flag is always re-armed at the end.
        /// </summary>
        private void WorkWithFontFamilyOnSelectionChanged()
        {
            string fontFamily = GetCurrentFontFamily();
            if (this._isStyleChangeInitBySelection && fontFamily != (this._fontComboBox.SelectedValue != null ? this._fontComboBox.SelectedValue.ToString() : null))
            {
                this._fontComboBox.SelectedValue = this.defaultFontFamily.SelectedValue;
            }

            this._isStyleChangeInitBySelection = true;
        }

        private void WorkWithFontFamilyOnCaretPositionChanged()
        {
            // Together the four checks below copy the default family's value into the combo in
            // every case except two: the detected family already equals the combo's value, or both
            // are null.
            string fontFamily = GetCurrentFontFamily();

            if (fontFamily != null && this._fontComboBox.SelectedValue != null && fontFamily != this._fontComboBox.SelectedValue.ToString())
            {
                this._fontComboBox.SelectedValue = this.defaultFontFamily.SelectedValue;
            }

            if (fontFamily != null && this._fontComboBox.SelectedValue == null)
            {
                this._fontComboBox.SelectedValue = this.defaultFontFamily.SelectedValue;
            }

            if (fontFamily == null && this._fontComboBox.SelectedValue != null)
            {
                this._fontComboBox.SelectedValue = this.defaultFontFamily.SelectedValue;
            }

            if (fontFamily == null && this._fontComboBox.SelectedValue != null && this.defaultFontFamily.SelectedValue != null)
            {
                this._fontComboBox.SelectedValue = this.defaultFontFamily.SelectedValue;
            }

            // Re-armed here too, so a font picked from the dropdown is protected from only one
            // sync pass.
            this._isStyleChangeInitBySelection = true;
        }

        #endregion fontComboBox

        #region fontSizeComboBox

        private void defaultFontSize_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this._fontSizeComboBox.IsEnabled = this.defaultFontSize.IsEnabled;
        }

        /// <summary>
        /// Works like GetCurrentFontSize's family counterpart: it returns null for mixed sizes. The
        /// shared size is rounded to two decimals, so 14.6666 comes back as 14.67. The comparison
        /// with each span uses the unrounded value.
        /// </summary>
        private double? GetCurrentFontSize()
        {
            // FontSize of Span
            double fontSize = this.radRichTextBox.CurrentEditingStyle.SpanProperties.FontSize;

            // Check if selected wordBoxes have other fontSize
            var selectedBoxes = this.radRichTextBox.Document.Selection.GetSelectedBoxes();
            foreach (InlineLayoutBox tmpBox in selectedBoxes)
            {
                var span = tmpBox.AssociatedInline as Span;
                if (span == null)
                    continue;

                if (span.FontSize != fontSize)
                {
                    return null;
                }
            }
            return Math.Round(fontSize, 2);
        }

        private void fontSizeComboBox_DropDownClosed(object sender, EventArgs e)
        {
            if (this._fontSizeComboBox.SelectedValue == null) return;

            // Item tags hold the size as text. The tag is parsed with en-US number formatting, so
            // "10.5" gives 10.5. If parsing fails, TryParse leaves 0.
            string selectedFontSize = ((RadRibbonComboBoxItem)this._fontSizeComboBox.SelectedValue).Tag.ToString();

            double doubleFontSize;
            var culture = new CultureInfo("en-US", true);
            Double.TryParse(selectedFontSize, NumberStyles.Any, culture.NumberFormat, out doubleFontSize);

            // The size is applied only when a defaultFontSize item has the same tag text. That
            // item becomes the default's selection and the parsed value goes to the editor.
            foreach (object tmpObject in this.defaultFontSize.Items)
            {
                var tmpItem = tmpObject as RadRibbonComboBoxItem;
                if (tmpItem == null)
                    continue;

                if (tmpItem.Tag.ToString() != selectedFontSize)
                    continue;

                // Used selecting when user made selection
                this._isStyleChangeInitBySelection = false;

                this.defaultFontSize.SelectedValue = tmpItem;
                this.radRichTextBox.ChangeFontSize(doubleFontSize);
                this.radRichTextBox.Focus();
                break;
            }
        }

        private void WorkWithFontSizeOnSelectionChanged()
        {
            double? fontSize = GetCurrentFontSize();
            // The combo's current size comes from its selected item's tag, or null when nothing is
            // selected.
            string currentFontSize = this._fontSizeComboBox.SelectedValue != null
                ? ((RadRibbonComboBoxItem)this._fontSizeComboBox.SelectedValue).Tag.ToString()
                : null;

            string currentFontSizeByStyleNull = this.defaultFontSize.SelectedValue != null ? ((RadRibbonComboBoxItem)this.defaultFontSize.SelectedValue).Tag.ToString() : null;

            double currentFontSizeByStyleDouble;
            var culture = new CultureInfo("en-US", true);
            // The default size is parsed with en-US formatting. A null or unparsable tag leaves 0,
            // and the tag lookup then searches for "0".
            Double.TryParse(currentFontSizeByStyleNull, NumberStyles.Any, culture.NumberFormat, out currentFontSizeByStyleDouble);

            // The detected size is compared with the combo's tag by the nullable double's default
            // string form. If they differ while the flag is set, the combo is pointed at the item
            // whose tag matches the default size, or cleared for a mixed selection.
            if (_isStyleChangeInitBySelection && (fontSize.HasValue ? fontSize.ToString() : null) != currentFontSize)
            {
                _fontSizeComboBox.SelectedValue = fontSize.HasValue ? GetFontSizeRadRibbonComboBoxItemByTag(currentFontSizeByStyleDouble) : null;

                // When no item has the needed tag but the size is known, the size is written as
                // free text using DocumentHelpers formatting.
                if (_fontSizeComboBox.SelectedValue == null && fontSize.HasValue)
                {
                    this._fontSizeComboBox.Text = DocumentHelpers.GetFontSizeByDoubleDigit(fontSize.GetValueOrDefault());
                }

                // For a mixed selection with leftover text and no selected item, the text is
                // blanked so no stale size is shown.
                if (_fontSizeComboBox.SelectedValue == null && !string.IsNullOrEmpty(this._fontSizeComboBox.Text) && !fontSize.HasValue)
                {
                    this._fontSizeComboBox.Text = "";
                }
            }

            _isStyleChangeInitBySelection = true;
        }

        private void WorkWithFontSizeOnCaretPositionChanged()
        {
            double? fontSize = GetCurrentFontSize();
            string currentFontSize = this._fontSizeComboBox.SelectedValue != null
                ? ((RadRibbonComboBoxItem)this._fontSizeComboBox.SelectedValue).Tag.ToString()
                : null;

            // The same size values as in the selection handler are gathered here, and the
            // default's tag is parsed the same way.
            string defaultFontSizeSelectedValue = this.defaultFontSize.SelectedValue != null
                ? ((RadRibbonComboBoxItem)this.defaultFontSize.SelectedValue).Tag.ToString()
                : null;

            double currentFontSizeByDefaultDouble;
            var culture = new CultureInfo("en-US", true);
            Double.TryParse(defaultFontSizeSelectedValue, NumberStyles.Any, culture.NumberFormat, out currentFontSizeByDefaultDouble);

            // Together the four checks below select the item matching the default size in every
            // case except two: the detected size already equals the combo's tag, or both are null.
            if (fontSize.HasValue && currentFontSize != null && fontSize.ToString() != currentFontSize)
            {
                this._fontSizeComboBox.SelectedValue = GetFontSizeRadRibbonComboBoxItemByTag(currentFontSizeByDefaultDouble);
            }

            if (fontSize.HasValue && currentFontSize == null)
            {
                this._fontSizeComboBox.SelectedValue = GetFontSizeRadRibbonComboBoxItemByTag(currentFontSizeByDefaultDouble);
            }

            if (!fontSize.HasValue && currentFontSize != null)
            {
                this._fontSizeComboBox.SelectedValue = GetFontSizeRadRibbonComboBoxItemByTag(currentFontSizeByDefaultDouble);
            }

            if (!fontSize.HasValue && currentFontSize != null && defaultFontSizeSelectedValue != null)
            {
                this._fontSizeComboBox.SelectedValue = GetFontSizeRadRibbonComboBoxItemByTag(currentFontSizeByDefaultDouble);
            }

            // These fallbacks run after the checks above. A known size with no matching item is
            // shown as text; a mixed size clears any leftover text.
            if (_fontSizeComboBox.SelectedValue == null && fontSize.HasValue)
            {
                this._fontSizeComboBox.Text = DocumentHelpers.GetFontSizeByDoubleDigit(fontSize.GetValueOrDefault());
            }

            if (_fontSizeComboBox.SelectedValue == null && !string.IsNullOrEmpty(this._fontSizeComboBox.Text) && !fontSize.HasValue)
            {
                this._fontSizeComboBox.Text = "";
            }

            this._isStyleChangeInitBySelection = true;
        }

        /// <summary>
        /// After the editor's IncrementFontSizeCommand runs, the size combo is refreshed. Other
        /// commands pass through untouched.
        /// </summary>
        private void radRichTextBox_IncrementFontSizeCommandHandler(object sender, CommandExecutedEventArgs e)
        {
            if (e.Command is Telerik.Windows.Documents.RichTextBoxCommands.IncrementFontSizeCommand)
            {
                var fontSize = GetCurrentFontSize();
                var currentFontSizeByStyle = this.defaultFontSize.SelectedValue != null ? ((RadRibbonComboBoxItem)this.defaultFontSize.SelectedValue).Tag.ToString() : null;
                // With a default size selected, the combo shows the item tagged with the default
                // size if the selection has one shared size. Otherwise its text is blanked.
                if (this.defaultFontSize.SelectedValue != null)
                {
                    double doubleFontSize;
                    var culture = new CultureInfo("en-US", true);
                    Double.TryParse(currentFontSizeByStyle, NumberStyles.Any, culture.NumberFormat, out doubleFontSize);

                    if (fontSize.HasValue && currentFontSizeByStyle != null)
                    {

                        this._fontSizeComboBox.SelectedValue = GetFontSizeRadRibbonComboBoxItemByTag(doubleFontSize);
                    }
                    else
                    {
                        this._fontSizeComboBox.Text = "";
                    }
                }
                else
                {
                    // With no default size selected, the item is cleared and the raw size is shown
                    // as text. For a mixed selection GetValueOrDefault gives 0, so the formatted 0
                    // is shown.
                    _fontSizeComboBox.SelectedValue = null;
                    this._fontSizeComboBox.Text = DocumentHelpers.GetFontSizeByDoubleDigit(fontSize.GetValueOrDefault());
                }
            }
        }

        /// <summary>
        /// Mirrors the increment handler for DecrementFontSizeCommand, using the same default-size
        /// rules.
        /// </summary>
        private void radRichTextBox_DecrementFontSizeCommandHandler(object sender, CommandExecutedEventArgs e)
        {
            if (e.Command is Telerik.Windows.Documents.RichTextBoxCommands.DecrementFontSizeCommand)
            {
                var fontSize = GetCurrentFontSize();
                var currentFontSizeByStyle = this.defaultFontSize.SelectedValue != null ? ((RadRibbonComboBoxItem)this.defaultFontSize.SelectedValue).Tag.ToString() : null;

                if (this.defaultFontSize.SelectedValue != null)
                {
                    double doubleFontSize;
                    var culture = new CultureInfo("en-US", true);
                    Double.TryParse(currentFontSizeByStyle, NumberStyles.Any, culture.NumberFormat, out doubleFontSize);

                    if (fontSize.HasValue && currentFontSizeByStyle != null)
                    {
                        this._fontSizeComboBox.SelectedValue = GetFontSizeRadRibbonComboBoxItemByTag(doubleFontSize);
                    }
                    else
                    {
                        this._fontSizeComboBox.Text = "";
                    }
                }
                else
                {
                    _fontSizeComboBox.SelectedValue = null;
                    this._fontSizeComboBox.Text = DocumentHelpers.GetFontSizeByDoubleDigit(fontSize.GetValueOrDefault());
                }
            }
        }

        /// <summary>
        /// Finds the first RadRibbonComboBoxItem in the size combo whose tag text equals the size
        /// written with invariant culture. For example, 11.5 matches tag "11.5" and 12 matches tag
        /// "12". Returns null if no item matches.
        /// </summary>
        private RadRibbonComboBoxItem GetFontSizeRadRibbonComboBoxItemByTag(double tag)
        {
            foreach (object tmpObject in this._fontSizeComboBox.Items)
            {
                var tmpItem = tmpObject as RadRibbonComboBoxItem;
                if (tmpItem == null)
                    continue;

                if (tmpItem.Tag.ToString() != tag.ToString(CultureInfo.InvariantCulture))
                    continue;

                return tmpItem;
            }
            return null;
        }

        #endregion fontSizeComboBox

        #region highlightColorButton

        private void defaultHighlightColor_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this._highlightColorBtn.IsEnabled = this.defaultHighlightColor.IsEnabled;
        }

        /// <summary>
        /// Applies the picker's colour as the highlight on the editor selection and records it on
        /// defaultHighlightColor. Focus then returns to the editor.
        /// </summary>
        private void highlightColor_DropDownClosed(object sender, EventArgs e)
        {
            Color selectedColor = this._highlightColorBtn.SelectedColor;
            this.radRichTextBox.ChangeTextHighlightColor(selectedColor);
            this.defaultHighlightColor.SelectedColor = selectedColor;
            this.radRichTextBox.Focus();
        }

        private void highlightColor_Click(object sender, RoutedEventArgs e)
        {
            // A click on the button part reapplies the currently chosen colour without opening the
            // dropdown.
            this.highlightColor_DropDownClosed(sender, e);
        }

        #endregion highlightColorButton

        #region textColorButton

        private void defaultTextColor_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this._textColorBtn.IsEnabled = this.defaultTextColor.IsEnabled;
        }

        /// <summary>
        /// Same pattern as the highlight picker, but for the text foreground colour.
        /// </summary>
        private void textColor_DropDownClosed(object sender, EventArgs e)
        {
            Color tmpTextColorColor = this._textColorBtn.SelectedColor;
            this.radRichTextBox.ChangeTextForeColor(tmpTextColorColor);
            this.defaultTextColor.SelectedColor = tmpTextColorColor;
            this.radRichTextBox.Focus();
        }

        private void textColor_Click(object sender, RoutedEventArgs e)
        {
            // A click reapplies the current text colour, as the highlight button does.
            this.textColor_DropDownClosed(sender, e);
        }

        #endregion textColorButton

        /// <summary>
        /// Brings the toggle buttons in line with the editor's current editing style.
        /// </summary>
        private void radRichTextBox_CurrentEditingStyleChanged(object sender, EventArgs e)
        {
            // Each toggle is read in its own try block. If reading one property throws, the error
            // is logged and the remaining toggles are still updated.
            try
            {
                _boldBtn.IsChecked = radRichTextBox.CurrentEditingStyle.SpanProperties.FontWeight == FontWeights.Bold;
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.radRichTextBox_CurrentEditingStyleChanged()", string.Format("{0}", ex.Message));
            }
            try
            {
                _italicBtn.IsChecked = radRichTextBox.CurrentEditingStyle.SpanProperties.FontStyle == FontStyles.Italic;
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.radRichTextBox_CurrentEditingStyleChanged()", string.Format("{0}", ex.Message));
            }
            try
            {
                // Underline counts as on for any decoration type other than NoneLineDecoration.
                _underlineBtn.IsChecked = radRichTextBox.CurrentEditingStyle.SpanProperties.UnderlineDecoration.GetType() != typeof(NoneLineDecoration);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.radRichTextBox_CurrentEditingStyleChanged()", string.Format("{0}", ex.Message));
            }
            try
            {
                _strikeBtn.IsChecked = radRichTextBox.CurrentEditingStyle.SpanProperties.Strikethrough;
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.radRichTextBox_CurrentEditingStyleChanged()", string.Format("{0}", ex.Message));
            }

            //lr
            _l2RBtn.IsChecked = false;
            // Both direction buttons are cleared first, so at most one ends up checked. A flow
            // direction that is neither left-to-right nor right-to-left leaves both unchecked.
            _r2LBtn.IsChecked = false;

            if (radRichTextBox.CurrentEditingStyle.ParagraphProperties.FlowDirection == FlowDirection.LeftToRight)
                _l2RBtn.IsChecked = true;
            if (radRichTextBox.CurrentEditingStyle.ParagraphProperties.FlowDirection == FlowDirection.RightToLeft)
                _r2LBtn.IsChecked = true;

            //al
            _alJustifyBtn.IsChecked = false;
            // The four alignment buttons are cleared first; then the one matching the paragraph's
            // alignment, if any, is checked.
            _alRightBtn.IsChecked = false;
            _alCenterBtn.IsChecked = false;
            _alLeftBtn.IsChecked = false;

            if (radRichTextBox.CurrentEditingStyle.ParagraphProperties.TextAlignment == RadTextAlignment.Center)
                _alCenterBtn.IsChecked = true;
            if (radRichTextBox.CurrentEditingStyle.ParagraphProperties.TextAlignment == RadTextAlignment.Justify)
                _alJustifyBtn.IsChecked = true;
            if (radRichTextBox.CurrentEditingStyle.ParagraphProperties.TextAlignment == RadTextAlignment.Left)
                _alLeftBtn.IsChecked = true;
            if (radRichTextBox.CurrentEditingStyle.ParagraphProperties.TextAlignment == RadTextAlignment.Right)
                _alRightBtn.IsChecked = true;
        }

        /// <summary>
        /// Returns true when the caret lies inside any non-empty selection range. Empty ranges are
        /// skipped, so a bare caret with no selected text gives false. Each range is tested against
        /// a new DocumentPosition built from the caret.
        /// </summary>
        private bool IsCarrentPositionInsideSelection()
        {
            DocumentPosition caretPosition = this.radRichTextBox.Document.CaretPosition;
            foreach (var selectedRange in this.radRichTextBox.Document.Selection.Ranges)
            {
                if (selectedRange.IsEmpty)
                    continue;

                if (selectedRange.ContainsPosition(new DocumentPosition(caretPosition)))
                    return true;
            }

            return false;
        }

        private void radRichTextBox_CaretPositionChanged(object sender, EventArgs e)
        {
            // On each caret move the topic tree and comments are updated first, then the font
            // family combo, then the size combo.
            this.WorkWithTopicTreeOnCarretPositionChange();
            this.WorkWithCommentsOnCarretPositionChange();
            this.WorkWithFontFamilyOnCaretPositionChanged();
            this.WorkWithFontSizeOnCaretPositionChanged();
        }

        private void radRichTextBox_SelectionChanged(object sender, EventArgs e)
        {
            // Selection changes drive only the font family and size syncs, which also re-arm
            // _isStyleChangeInitBySelection.
            this.WorkWithFontFamilyOnSelectionChanged();
            this.WorkWithFontSizeOnSelectionChanged();
        }

        private void radRichTextBox_VerticalScrollBar_ValueChanged(object sender,
            RoutedPropertyChangedEventArgs<double> e)
        {
            // Page statistics are recomputed on every vertical scroll.
            this.SetDocumentPageStatistics();
        }

        private void linkImageToAVBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The database context is created before any check, so early returns still happen
                // after it exists.
                var context = new SmartDbContext(false);
                var selection = this.radRichTextBox.Document.Selection;
                // A single selected inline is required. Without one the user is warned and nothing
                // else runs.
                var inline = selection.GetSelectedSingleInline();
                if (inline == null)
                {
                    MessageBox.Show("Pasirinkite media rinkmeną dokumente!", "Klaida", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // The media id is taken from the parsed media tag when the tag parses. Otherwise
                // the raw tag string is used as the id.
                var mediaTag = RadDocumentMediaTagHelper.ToDto(inline.Tag);
                string mediaGuid = mediaTag != null ? mediaTag.Guid : inline.Tag;
                // An empty id, or one exactly 10 characters long, is rejected with a message
                // before parsing. Other ids go to Guid.Parse, which throws on bad text; the outer
                // catch then logs the error.
                if (mediaGuid.IsNullOrEmpty() || mediaGuid.Length == 10)
                {
                    MessageBox.Show("Pasirinkta media dar neįkelta į serverį. Susieti negalima.", "Klaida", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                Guid guid = Guid.Parse(mediaGuid);
                // Only the media type is read for the record with this GUID. If no record is
                // found, the checks continue as if the type were allowed.
                var media = context.PartsMedias
                    .Where(pm => pm.GUID == guid)
                    .Select(pm => new { Type = pm.MediaType })
                    .FirstOrDefault();

                // Media of type "i" is refused, since linking accepts only audio or video.
                if (media != null && media.Type == "i")
                {
                    MessageBox.Show("Susieti galima tik video arba audio", "Klaida", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (inline != null)
                {
                    // The user must confirm with Yes before the replacement preview picture is
                    // chosen.
                    var result = MessageBox.Show("Šis veiksmas pakeis pasirenkamo audio arba video peržiūros paveiksliuką. Testi?", "Perspėjimas", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    if (result == MessageBoxResult.Yes)
                    {
                        // The media picker opens for the document's part without blocking. The
                        // chosen item arrives later through MediaInsertSelectedEvent in
                        // linkImageToAVBtn_SelectEvent.
                        var mediaSelectionForm = new MediaSelectionForm(this._document.PartId);
                        mediaSelectionForm.Show();
                        mediaSelectionForm.MediaInsertSelectedEvent += new MediaInsertSelectedHandler(linkImageToAVBtn_SelectEvent);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the steps above, including a bad GUID or a database error, is
                // logged and not rethrown.
                Log.WriteLog(LogLevel.Error, "WorkViewControl.linkImageToAVBtn_Click()", string.Format("{0}", ex.Message));
            }
        }
    }
}
