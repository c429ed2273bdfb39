/*
 * Handles importing, pasting and protecting content in the work view's rich text editor. When the
 * active editor changes, either the main paste handler or the note paste handler is attached.
 * Pastes take the Telerik clipboard fragment if there is one, and otherwise look for a list of
 * files on the Windows clipboard. Main-editor pastes have their fonts normalised, their images
 * checked and tagged, and their bookmarks and comments stripped before being inserted at the caret
 * of _documentEditor. ImportDocument loads an existing file after its media is downloaded, or
 * builds and saves a new one. DataContext is set only when that succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Forms;
using BrireVia.Forms;
using Galvetix.Base.Utils;
using Galvetix.Telerik.Extensions.Extensions;
using Galvetix.Telerik.Extensions.DataObjects;
using TelvoNex.Helpers;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.UI;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.Selection;
using DataFormat = System.Windows.DataFormat;
using DataObject = System.Windows.DataObject;
using MessageBox = System.Windows.MessageBox;
using SOLVALIN.xDocControl;
using TELNOTIA;
using SYVORA;
using TelvoNex;
using TelvoNex.Helpers.Base;
using TelvoNex.Xaml;
using Size = System.Windows.Size;

namespace BrireVia.ViewControls
{
    /// <summary>
    /// Interaction logic for WorkViewControl.xaml
    /// </summary>
    public partial class WorkViewControl : NsUserControlBase, IViewControl
	{

        #region UI Event handlers

        #region Toolbar Ribbon

        /// <summary>
        /// The actual import runs in ImportWordWindow, which gets the editor, the shared document
        /// editor, the topic tree and the chosen path. This handler catches only errors raised
        /// while showing the dialog or creating and showing that window.
        /// </summary>
        private void ImportWordBtnOnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var ofd = new OpenFileDialog { DefaultExt = ".docx", Filter = "Word Files (*.docx)|*.docx" };

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    var fileSelected = ofd.FileName;
                    var loadingWindow = new ImportWordWindow(this, radRichTextBox, _documentEditor, topicTree, fileSelected);
                    loadingWindow.Show();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "ImportWordBtnOnClick()", "Import error", ex);
                MessageBox.Show("Klaida atidarant dokumentą. Bandykite dar kartą.", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ClearTrackChangesBtnOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // Goes through the shared _documentEditor, so it acts on the document that
            // _documentEditor was built for.
            _documentEditor.ClearTrackChanges();
        }

        #endregion

        #region RadRichTextBox

        private void radRichTextBox_ActiveDocumentEditorChanged(object sender, ActiveDocumentEditorChangedEventArgs activeDocumentEditorChangedEventArgs)
        {
            // Does nothing until _lastActiveEditor has been given a value elsewhere. After that it
            // keeps pointing at whichever editor was activated last.
            if (_lastActiveEditor == null) return;

            _lastActiveEditor = (RadRichTextBox)radRichTextBox.ActiveDocumentEditor;
            switch (activeDocumentEditorChangedEventArgs.DocumentEditorType)
            {
                case DocumentEditorType.Main:
                    // Each handler is removed before it is added so that reactivating the same
                    // editor never subscribes it twice. Removing the other handler keeps main and
                    // note paste handling from both running on one editor.
                    _lastActiveEditor.CommandExecuting -= noteEditor_CommandExecuting;
                    _lastActiveEditor.CommandExecuting -= radRichTextBox_CommandExecuting;
                    _lastActiveEditor.CommandExecuting += radRichTextBox_CommandExecuting;
                    break;

                case DocumentEditorType.Note:
                    _lastActiveEditor.CommandExecuting -= radRichTextBox_CommandExecuting;
                    // Note editors get Times New Roman at the size stored under key "10" in the
                    // font-size table. HandleNotePasteFromTelerikClipboard applies the same values
                    // to pasted text.
                    _lastActiveEditor.FontFamily = new FontFamily("Times New Roman");
                    _lastActiveEditor.FontSize = PlainTypeConverters.StringToDouble(DocumentHelpers.GetDocumentFontSizes()["10"]);
                    _lastActiveEditor.DocumentInheritsDefaultStyleSettings = true;
                    _lastActiveEditor.CommandExecuting -= noteEditor_CommandExecuting;
                    _lastActiveEditor.CommandExecuting += noteEditor_CommandExecuting;
                    break;
            }


        }

        /// <summary>
        /// Takes over a paste only when the Telerik clipboard holds a fragment. If there is none,
        /// or an exception is thrown before Cancel is set, the editor's default paste goes ahead.
        /// </summary>
        private void noteEditor_CommandExecuting(object sender, Telerik.Windows.Documents.RichTextBoxCommands.CommandExecutingEventArgs e)
        {
            if (e.Command is Telerik.Windows.Documents.RichTextBoxCommands.PasteCommand)
            {
                try
                {
                    var fragment = ClipboardEx.GetDocument();
                    if (fragment != null)
                    {
                        HandleNotePasteFromTelerikClipboard(sender, e, fragment);
                        e.Cancel = true;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLog(LogLevel.Error, "WorkViewControl.noteEditor_CommandExecuting()", "Error on handling pasted content", ex);
                }
            }
        }

        private void radRichTextBox_DocumentContentChanged(object sender, EventArgs e)
        {
            // The IsLoaded guard means content changes made before the control is loaded, such as
            // those during the initial import, do not mark the document as needing a save or
            // update the page statistics.
            if (radRichTextBox.IsLoaded)
            {
                _needToSave = true;
                SetDocumentPageStatistics();
            }
        }

        private void radRichTextBox_CommandExecuting(object sender, Telerik.Windows.Documents.RichTextBoxCommands.CommandExecutingEventArgs e)
        {
            radRichTextBox_PasteCommandHandler(sender, e);
        }

        private void radRichTextBox_CommandExecuted(object sender, Telerik.Windows.Documents.RichTextBoxCommands.CommandExecutedEventArgs e)
        {
            // Every executed command is handed to both font-size handlers in turn.
            radRichTextBox_IncrementFontSizeCommandHandler(sender, e);
            radRichTextBox_DecrementFontSizeCommandHandler(sender, e);
        }

        /// <summary>
        /// If no exception is thrown, the built-in paste is always cancelled and replaced by one of
        /// the two handlers. On the Windows clipboard path only file lists are used, so other
        /// clipboard formats insert nothing here. _needToSave is set even when nothing ends up
        /// being inserted.
        /// </summary>
        private void radRichTextBox_PasteCommandHandler(object sender, Telerik.Windows.Documents.RichTextBoxCommands.CommandExecutingEventArgs e)
        {
            if (e.Command is Telerik.Windows.Documents.RichTextBoxCommands.PasteCommand)
            {
                try
                {
                    Log.WriteLog(LogLevel.Debug, "WorkViewControl.radRichTextBox_CommandExecuting()", $"Executing: {e.Command}", null);

                    var fragment = ClipboardEx.GetDocument();
                    if (fragment != null)
                    {
                        HandlePasteFromTelerikClipboard(sender, e, fragment);
                        e.Cancel = true;
                    }
                    else
                    {
                        HandlePasteFromWinClipboard(sender, e);
                        e.Cancel = true;
                    }

                    _needToSave = true;
                }
                catch (Exception ex)
                {
                    Log.WriteLog(LogLevel.Error, "WorkViewControl.radRichTextBox_PasteCommandHandler()", "Error on handling pasted content", ex);
                }
            }
        }

        /// <summary>
        /// Only Spans that sit directly in top-level paragraphs are reset to Times New Roman at
        /// size "10". Inlines inside other block types are left as they are. Unlike the main-editor
        /// path, images, bookmarks and comments are not processed. The result is inserted through
        /// _lastActiveEditor, the editor that raised the note paste.
        /// </summary>
        private void HandleNotePasteFromTelerikClipboard(object sender, Telerik.Windows.Documents.RichTextBoxCommands.CommandExecutingEventArgs e, DocumentFragment fragment)
        {
            Log.WriteLog(LogLevel.Debug, "WorkViewControl.HandleNotePasteFromTelerikClipboard()", $"Handling paste from telerik clipboard", null);
            var document = fragment.ToDocument();
            // The selection is created on the converted document, and SelectAll runs after the
            // font loop so that the fragment includes the changed spans.
            var selection = new DocumentSelection(document);

            // Font check
            foreach (var section in document.Sections)
            {
                foreach (var block in section.Blocks)
                {
                    var paragraph = block as Paragraph;
                    if (paragraph != null)
                    {
                        foreach (var inline in paragraph.Inlines)
                        {
                            if (inline is Span)
                            {
                                var span = inline as Span;
                                span.FontFamily = new FontFamily("Times New Roman");
                                span.FontSize = PlainTypeConverters.StringToDouble(DocumentHelpers.GetDocumentFontSizes()["10"]);
                            }
                        }
                    }
                }
            }

            // Paste doc to right place
            selection.SelectAll();
            _lastActiveEditor.InsertFragment(new DocumentFragment(selection));
            Log.WriteLog(LogLevel.Debug, "WorkViewControl.HandleNotePasteFromTelerikClipboard()", "Finished handling paste from telerik clipboard", null);
        }

        private void HandlePasteFromTelerikClipboard(object sender, Telerik.Windows.Documents.RichTextBoxCommands.CommandExecutingEventArgs e, DocumentFragment fragment)
        {
            Log.WriteLog(LogLevel.Debug, "WorkViewControl.HandlePasteFromTelerikClipboard()", $"Handling paste from telerik clipboard", null);
            // Converting the clipboard fragment into a standalone RadDocument lets the walk in
            // InsertDocumentToCarretPosition change it without touching the clipboard.
            var document = fragment.ToDocument();

            InsertDocumentToCarretPosition(document);

            Log.WriteLog(LogLevel.Debug, "WorkViewControl.HandlePasteFromTelerikClipboard()", "Finished handling paste from telerik clipboard", null);
        }

        /// <summary>
        /// Sets the pasted document's default style to Times New Roman at size "12", which affects
        /// text that has no explicit font of its own. It then walks every top-level block with
        /// HandlePastedContentInline. If the whole walk passes, the document is inserted at the
        /// caret of _documentEditor.
        /// </summary>
        public void InsertDocumentToCarretPosition(RadDocument document)
        {
            // This editor is bound to the pasted document, not the target, so the bookmark and
            // comment deletions during the walk only change the pasted copy.
            var editor = new RadDocumentEditor(document);

            // Font check
            document.Style.SetPropertyValue(Span.FontFamilyProperty, new FontFamily("Times New Roman"));
            document.Style.SetPropertyValue(Span.FontSizeProperty, double.Parse(DocumentHelpers.GetDocumentFontSizes()["12"]));

            foreach (var section in document.Sections)
            {
                foreach (var block in section.Blocks)
                {
                    var element = block;
                    if (element != null)
                    {
                        // If a block is rejected because of an image with a bad format or size,
                        // the whole paste is dropped and nothing is inserted. A rejection deeper
                        // in the tree is passed up by the recursive call.
                        if (!HandlePastedContentInline(element, editor, document))
                            return;
                    }
                }
            }

            // Layout is refreshed after the walk has changed the tree and before the whole
            // document is selected and copied into the fragment.
            document.UpdateLayout();

            // Paste doc to right place
            var selection = new DocumentSelection(document);
            selection.SelectAll();
            var fragmentToInsert = new DocumentFragment(selection);
            _documentEditor.InsertFragment(fragmentToInsert);
            // Once the fragment has been inserted, the local references are cleared. The thread
            // then waits for pending finalizers and forces a full collection, on every main-editor
            // paste that passes validation.
            editor = null;   
            selection = null;
            fragmentToInsert = null;  
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
        /// <summary>
        /// Walks one element and its descendants. Images get a new media tag, and bookmarks and
        /// comments are removed so they are not carried into the target document. It returns false
        /// when this element or any descendant is an image of a bad format or size.
        /// </summary>
        private bool HandlePastedContentInline(DocumentElement element, RadDocumentEditor editor, RadDocument pastedDoc)
        {
            #region Handle pasted image
            // An image is checked for its extension first and then for its size. Either failure
            // ends the walk with false. Only the format failure shows a message from this method.
            if (element is ImageInline || element is FloatingImageBlock)
            {
                if (element is ImageInline && !FileHelpers.IsValidImageForRadDocumentExtension((element as ImageInline).Extension) ||
                    element is FloatingImageBlock && (element as FloatingImageBlock).ImageInline != null && !FileHelpers.IsValidImageForRadDocumentExtension((element as FloatingImageBlock).ImageInline.Extension))
                {
					// Dispatcher.Invoke shows the error box synchronously through the control's
					// dispatcher before false is returned.
					Dispatcher.Invoke(() => MessageBox.Show($"Rankiniu būdu galima įkelti tik paveikslėlius. Tinkami formatai - {FileHelpers.GetValidImageForRadDocumentFormats()}", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error));
                    return false;
                }

				if (element is ImageInline && !ImgHelper.ValidateImageSizeForGui((element as ImageInline).RawData, true) ||
                    element is FloatingImageBlock && (element as FloatingImageBlock).ImageInline != null && !ImgHelper.ValidateImageSizeForGui((element as FloatingImageBlock).ImageInline.RawData, true))
                {
                    return false;
                }

				// Each accepted image gets a new tag built from a random 10-character string and
				// the type "i", so the pasted copy does not keep the tag it had in its source
				// document.
				var helper = new RadDocumentMediaTagHelper(RandomValueGenerator.RandomStringWithDigits(10), "i");
                string tag = helper.ToString();
                if (element is ImageInline)
                {
                    element.Tag = tag;
                }
                else
                {
                    // A floating image block and the image inline inside it get the same tag
                    // string.
                    element.Tag = tag;
                    (element as FloatingImageBlock).ImageInline.Tag = tag;
                }
            }
            #endregion
            else if (element is BookmarkRangeStart)
            {
                // The range starts are deleted through the editor of the pasted document. Their
                // matching ends are removed directly after recursion, further down.
                editor.DeleteBookmark(element as BookmarkRangeStart);
            }
            else if (element is CommentRangeStart)
            {
                editor.DeleteComment(element as CommentRangeStart);
            }
            // Recursion
            if (element.Children.Any())
            {
                // The child list is copied first because range-end elements remove themselves from
                // their parent's Children during the recursive calls, which would otherwise change
                // the collection while it is being enumerated.
                foreach (var child in element.Children.ToList())
                {
                    if (!HandlePastedContentInline(child, editor, pastedDoc))
                        return false;
                }
            }

            if (element is BookmarkRangeEnd)
            {
                // The end marker is detached from its parent directly, without going through the
                // editor.
                element.Parent.Children.Remove(element);
            }

            if (element is CommentRangeEnd)
            {
                element.Parent.Children.Remove(element);
            }

            return true;
        }

        /// <summary>
        /// Only the FileDrop format is read, meaning paths copied from a file browser. Each path is
        /// handled on its own inside a try block, so an unreadable or rejected file is logged or
        /// reported and the remaining files are still processed.
        /// </summary>
        private void HandlePasteFromWinClipboard(object sender, Telerik.Windows.Documents.RichTextBoxCommands.CommandExecutingEventArgs e)
        {
            Log.WriteLog(LogLevel.Debug, "WorkViewControl.HandlePasteFromWinClipboard()", $"Handling paste from windows clipboard", null);
            System.Windows.IDataObject dataClip = System.Windows.Clipboard.GetDataObject();
            if (dataClip != null)
            {
                #region Get Data from File Drop

                if (dataClip.GetDataPresent(System.Windows.DataFormats.FileDrop))
                {
                    string[] filePaths = dataClip.GetData(System.Windows.DataFormats.FileDrop) as string[];
                    if (filePaths == null)
                        return;

                    foreach (string item in filePaths)
                    {
                        try
                        {
                            // Validate image size
                            if (!ImgHelper.ValidateImageSizeForGui(item, true))
                                continue;

                            // The same open stream is used first for the image format check and
                            // then to build the ImageInline.
                            FileStream fileStream = new FileStream(item, FileMode.Open, FileAccess.Read);
                            if (FileHelpers.IsValidImageForRadDocument(fileStream))
                            {
								var helper = new RadDocumentMediaTagHelper(RandomValueGenerator.RandomStringWithDigits(10), "i");
                                ImageInline image = new ImageInline(fileStream) { Tag = helper.ToString() };
                                // The new image is scaled to fit the page width before it is
                                // inserted at the current position.
                                image = FixPastedImageSize(image);
                                InsertImageIntoCurrentPosition(image);
                            }
                            else
                            {
                                Dispatcher.Invoke(() => MessageBox.Show($"Rankiniu būdu galima įkelti tik paveikslėlius. Tinkami formatai - {FileHelpers.GetValidImageForRadDocumentFormats()}", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error));
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLog(LogLevel.Error, "WorkViewControl.radRichTextBox_PasteCommandHandler()", "Error on pasted image handling", ex);
                        }
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Limits the width to the section's default page width minus 96 and keeps the aspect
        /// ratio. For example, a page 816 wide gives a limit of 720, so a 1440×900 image with ratio
        /// 1.6 becomes 720×450. Images at or below the limit, and all heights, are left unchanged.
        /// </summary>
        private ImageInline FixPastedImageSize(ImageInline image)
        {
            double pageWidth = radRichTextBox.Document.SectionDefaultPageSize.Width - 96; // Margin F L (px)
            float aspectRatio = (float)image.Width / (float)image.Height;

            if (image.Width > pageWidth)
            {
                image.Width = pageWidth;
                image.Height = pageWidth / aspectRatio;
            }

            return image;
        }

        #endregion

        private void Global_SaveAllUnsavedEvent()
        {
            // Blocks the calling thread until Save(false) finishes. The result is stored but not
            // used.
            var taskResult = Save(false).Result;
        }

        private void workViewControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Debug, "WorkViewControl.workViewControl_Unloaded()", "Unloaded", null);
        }

        /// <summary>
        /// Has no effect in read-only mode. Otherwise it turns on enforced protection, sets the
        /// current user to "EditUser", and wraps each top-level paragraph whose Tag contains
        /// "edit_" in an editable permission range for that user. This leaves only those paragraphs
        /// open to editing. Paragraphs nested inside other blocks are not visited.
        /// </summary>
        private void SetPermissionRanges()
        {
            if(_isReadOnly)
                return;

            radRichTextBox.Document.ProtectionSettings.EnableDocumentProtection = true;
            radRichTextBox.Document.ProtectionSettings.Enforce = true;

            radRichTextBox.CurrentUser = new UserInfo("EditUser", "EditUser", "EditUser");

            var sections = radRichTextBox.Document.Sections;

            foreach (var section in sections)
            {
                foreach (var block in section.Blocks)
                {
                    if (block is Paragraph)
                    {
                        var para = block as Paragraph;


                        // Paragraphs without a tag are left read-only.
                        if (para.Tag != null && para.Tag.Contains("edit_"))
                        {
                            var info = new PermissionRangeInfo { Type = PermissionType.Editable, Name = "EditUser" };
                            var start = new Telerik.Windows.Documents.Model.PermissionRangeStart() { Info = info };
                            // The end marker gets a reference to its start, so the two form one
                            // range.
                            var end = new Telerik.Windows.Documents.Model.PermissionRangeEnd { Start = start };

                            // The start marker is placed before the first inline and the end after
                            // the last one, so the range covers the whole paragraph. In an empty
                            // paragraph the two markers end up next to each other.
                            if (para.Inlines.Any())
                                para.Inlines.AddBefore(para.Inlines.First, start);
                            else
                                para.Inlines.Add(start);
                            para.Inlines.Add(end);
                        }
                    }
                }
            }
        }

        private void insertSecBreakBtn_Click(object sender, RoutedEventArgs e)
        {
            radRichTextBox.InsertSectionBreak();
        }

        private void landscapeBtn_Click(object sender, RoutedEventArgs e)
        {
            // The orientation is read from the section that holds the caret and then switched to
            // the opposite one.
            var current = radRichTextBox.Document.CaretPosition.GetCurrentSectionBox().AssociatedSection.PageOrientation;
            if (current == PageOrientation.Landscape)
            {
                radRichTextBox.ChangeSectionPageOrientation(PageOrientation.Portrait);
            }
            else
            {
                radRichTextBox.ChangeSectionPageOrientation(PageOrientation.Landscape);
            }
        }

        #endregion UI Event handlers


        #region Private Methods

        /// <summary>
        /// For an existing file, the order is: track-changes settings, SaveMeta, current user,
        /// modal media download, reference rewrite on disk, then the XAML import. An error in any
        /// step closes the view but keeps the files. A new file is filled with topics and saved
        /// instead, and a failed save deletes its files. DataContext is set only when the method
        /// reaches its end.
        /// </summary>
        private void ImportDocument()
        {
            if (!_document.IsNewFile)
            {
                try
                {
                    SetTrackChangesSettings();

                    SaveMeta();

                    radRichTextBox.CurrentUser = new UserInfo(_document.User.RoleName, _document.User.Name, _document.User.Name);

                    Log.WriteLog(LogLevel.Debug, "DownloadDocument()", "Starting import", null);
                    #region Pull media from DB (v2)
                    #region Medijos failu pritraukimas su nauju langu
                    var context = new SmartDbContext();

                    // Gets the PartMediaId values recorded for this document's part and version.
                    // These are passed to the modal download window together with the media path.
                    List<int> list = context.DocMedias.Where(p => p.PartId == _document.PartId && p.Version == _document.Version).Select(p => p.PartMediaId).ToList();
                    var mediaWindow = new MultipleMediaDownloadForm(list, _document.MediaPath, SOLVALIN.MediaWork.MediaDataDownloadTypeEnum.ForDocument);
                    mediaWindow.ShowDialog();

                    // When the media download is cancelled, the open ends without DataContext, so
                    // the view reports that it did not load. A local copy, its entry and lock are
                    // kept; the caller releases a fresh download.
                    if (mediaWindow.Cancel)
                    {
                        return;
                    }
                    #endregion
                    // The file on disk is rewritten before it is opened, so the import reads the
                    // corrected namespace mapping.
                    FixBrokenReferences(_document.FilePath);
                    using (FileStream stream = File.Open(_document.FilePath, FileMode.Open))
                    {
                        radRichTextBox.Document = _xamlProvider.Import(stream);
                    }

                    Log.WriteLog(LogLevel.Debug, "ImportDocument()", "Import success", null);
                    #endregion
                }
                catch (Exception ex)
                {
                    Log.WriteLog(LogLevel.Error, "DownloadDocument()", "Import error", ex);
                    MessageBox.Show("Klaida atidarant dokumentą. Bandykite dar kartą.", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                    OnDocumentImportError();
                    return;
                }

            }
            else
            {
                // Shows the saving status text before the topics are built and the new document is
                // saved.
                this.UpdateSavingLabel("Saugoma...");
                radRichTextBox.Document.CaretPosition.MoveToLastPositionInDocument();
                var section = radRichTextBox.Document.Sections.FirstOrDefault();
                // CreateTopics writes through the editor, which the constructor only builds after
                // the import; a new document keeps its Document, so the editor can be built here.
                _documentEditor = new RadDocumentEditor(radRichTextBox.Document);
                CreateTopics(section, _document.PartsTopics);

                // Delete legacy startup paragraph
                section.Blocks.Remove(section.Blocks.First);

                // Blocks until the save task finishes. A false result is handled like an import
                // error, and the new document's files are deleted.
                if (!Save().Result)
                {
                    Log.WriteLog(LogLevel.Error, "ImportDocument()", "Import error on new document", null);
                    MessageBox.Show("Klaida kuriant dokumentą. Bandykite dar kartą.", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                    OnDocumentImportError(true);
                    return;
                }
            }

            DataContext = _document;
        }

        /// <summary>
        /// Fix broken references that were introduced by name change for Annotations
        /// </summary>
        /// <param name="filePath"></param>
        private void FixBrokenReferences(string filePath)
        {
            // Reads the whole file into memory, replaces the annotation namespace mapping, and
            // writes the text back. The write happens even when nothing matched. The dots in the
            // pattern are regex wildcards, so each one matches any single character.
            var fileContent = string.Empty;
            using (var sr = new StreamReader(filePath))
            {
                fileContent = sr.ReadToEnd();
                sr.Close();
            }

            fileContent = Regex.Replace(fileContent, @"TelvoNex.Xaml.Annotations;assembly=TelvoNex", "Galvetix.Telerik.Extensions.Annotations;assembly=Galvetix.Telerik.Extensions");

            using (var sw = new StreamWriter(filePath))
            {
                sw.Write(fileContent);
                sw.Close();
            }
        }

        /// <summary>
        /// The files are deleted only when deleteFiles is true, which is the case for a new
        /// document that failed to save. A failed delete is logged and the view is still closed and
        /// removed from the list under _controlId.
        /// </summary>
        private void OnDocumentImportError(bool deleteFiles = false)
        {
            if (deleteFiles)
            {
                try
                {
                    File.Delete(_document.FilePath);
                    File.Delete(_document.MetaPath);
                }
                catch (Exception ex)
                {
                    Log.WriteLog(LogLevel.Error, "WorkViewControl.DeleteFilesAndCloseOnError()", $"{ex.Message}");
                }
            }

            Global.CloseViewControl(_controlId);
            Global.RemoveDocFromList(_controlId);
        }        

        #endregion Private Methods
    }

}
