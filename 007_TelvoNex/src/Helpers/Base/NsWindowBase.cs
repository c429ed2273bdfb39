/*
 * Window base that adds a Ctrl+Shift+F11 shortcut. The shortcut exports every RadGridView in the
 * window as ExcelML and asks for a file name for each grid.
 */
using System.Text;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace TelvoNex.Helpers.Base
{
    public class NsWindowBase : Window
    {
        public NsWindowBase()
            : base()
        {
            AddShortcutTools();
        }
        private void AddShortcutTools()
        {
            // Registered without handledEventsToo, so the shortcut does not fire when a child
            // marks KeyDown as handled first.
            AddHandler(Keyboard.KeyDownEvent, new KeyEventHandler(HandleKeyDownEvent));
        }

        private void HandleKeyDownEvent(object sender, KeyEventArgs e)
        {
            // The mask checks only Ctrl and Shift, so Ctrl+Shift+Alt+F11 also triggers the export.
            if (e.Key == Key.F11 &&
                (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift))
            {
                ExportWindowGridData();
            }
        }


        private void ExportWindowGridData()
        {
            // One dialog opens per grid, in visual-tree order, and cancelling a dialog skips only
            // that grid.
            var grids = VisualTreeHelpers.FindVisualChildren<RadGridView>(this);
            foreach (var grid in grids)
            {
                ShowSaveGridDataAsExcel(grid);
            }
        }

        private void ShowSaveGridDataAsExcel(RadGridView grid)
        {
            var saveFileDialog = new SaveFileDialog
            {
                Title = grid.Name,
                DefaultExt = "xls",
                Filter = string.Format("{1} files (*.{0})|*.{0}|All files (*.*)|*.*", "xls", "Excel"),
                FilterIndex = 1
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                using (var stream = saveFileDialog.OpenFile())
                {
                    // Writes ExcelML in UTF-8 with column headers, column footers and group
                    // footers. The using block closes the file even when the export throws.
                    grid.Export(stream, new GridViewExportOptions
                    {
                        Format = ExportFormat.ExcelML,
                        Encoding = Encoding.UTF8,
                        ShowColumnHeaders = true,
                        ShowColumnFooters = true,
                        ShowGroupFooters = true
                    });
                }
            }
        }
    }
}
