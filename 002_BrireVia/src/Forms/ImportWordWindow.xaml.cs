using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using BrireVia.ViewControls;
using TelvoNex;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.FormatProviders.OpenXml.Docx;
using Telerik.Windows.Documents.Model;

namespace BrireVia.Forms
{
    /// <summary>
    /// Interaction logic for ImportWordWindow.xaml. Shown while a .docx file is read; its content
    /// goes in at the editor's caret through WorkViewControl.InsertDocumentToCarretPosition (house
    /// font, new media tags, no bookmarks or comments), then the window closes.
    /// </summary>
    public partial class ImportWordWindow
    {
        private readonly WorkViewControl _view;
        private readonly RadRichTextBox _editor;
        private readonly string _path;

        public ImportWordWindow(WorkViewControl view, RadRichTextBox editor, RadDocumentEditor documentEditor, RadTreeView tree, string path)
        {
            InitializeComponent();
            _view = view;
            _editor = editor;
            _path = path;
            fileTextBlock.Text = $"Importuojamas dokumentas {Path.GetFileName(path)}...";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after the window is drawn, so it shows while the document is read.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(Import));
        }

        private void Import()
        {
            try
            {
                RadDocument document;
                using (var stream = File.OpenRead(_path))
                {
                    document = new DocxFormatProvider().Import(stream);
                }
                _view.InsertDocumentToCarretPosition(document);
                _editor.Focus();
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "ImportWordWindow.Import()", "Import error", ex);
                MessageBox.Show("Klaida importuojant dokumentą. Bandykite dar kartą.", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            Close();
        }
    }
}
