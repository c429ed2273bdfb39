// Stand-in for Telerik UI for WPF (rich text box UI: toolbars, context menu, dialogs, colour
// picker): only the members this program uses; not the vendor's code. The toolbars, context menu
// and dialogs are named only in the editor's MEF type catalog, so they are bare classes.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Telerik.Windows.Controls.RichTextBoxUI
{
    public class SelectionMiniToolBar
    {
    }

    public class ImageMiniToolBar
    {
    }

    public class ContextMenu
    {
    }
}

namespace Telerik.Windows.Controls.RichTextBoxUI.ColorPickers
{
    /// <summary>
    /// A button showing SelectedColor. A click raises Click; its context menu offers colours, and
    /// closing that menu raises DropDownClosed.
    /// </summary>
    public class HighlightColorPicker : Button
    {
        private readonly Rectangle _swatch = new Rectangle { Width = 16, Height = 16, Fill = Brushes.Yellow };
        private Color _selectedColor = Colors.Yellow;

        public HighlightColorPicker()
        {
            Content = _swatch;
            var menu = new System.Windows.Controls.ContextMenu();
            foreach (var color in new[] { Colors.Yellow, Colors.Lime, Colors.Cyan, Colors.Magenta, Colors.Red, Colors.Blue, Colors.Black, Colors.White })
            {
                var item = new MenuItem { Header = new Rectangle { Width = 40, Height = 12, Fill = new SolidColorBrush(color) } };
                item.Click += (sender, e) => SelectedColor = color;
                menu.Items.Add(item);
            }
            menu.Closed += (sender, e) => DropDownClosed?.Invoke(this, EventArgs.Empty);
            ContextMenu = menu;
        }

        public Color SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                _selectedColor = value;
                _swatch.Fill = new SolidColorBrush(value);
            }
        }

        public event EventHandler DropDownClosed;
    }
}

namespace Telerik.Windows.Controls.RichTextBoxUI.Dialogs
{
    public class AddNewBibliographicSourceDialog { }

    public class ChangeEditingPermissionsDialog { }

    public class EditCustomDictionaryDialog { }

    public class FindReplaceDialog { }

    public class FloatingBlockPropertiesDialog { }

    public class FontPropertiesDialog { }

    public class ImageEditorDialog { }

    public class InsertCaptionDialog { }

    public class InsertCrossReferenceWindow { }

    public class InsertDateTimeDialog { }

    public class InsertTableDialog { }

    public class InsertTableOfContentsDialog { }

    public class ManageBibliographicSourcesDialog { }

    public class ManageBookmarksDialog { }

    public class ManageStylesDialog { }

    public class NotesDialog { }

    public class ProtectDocumentDialog { }

    public class RadInsertHyperlinkDialog { }

    public class RadInsertSymbolDialog { }

    public class RadParagraphPropertiesDialog { }

    public class SetNumberingValueDialog { }

    public class SpellCheckingDialog { }

    public class StyleFormattingPropertiesDialog { }

    public class TabStopsPropertiesDialog { }

    public class TableBordersDialog { }

    public class TablePropertiesDialog { }

    public class UnprotectDocumentDialog { }

    public class WatermarkSettingsDialog { }
}
