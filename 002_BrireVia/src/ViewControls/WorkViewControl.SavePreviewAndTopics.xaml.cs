/*
 * Ends editing sessions, saves, builds the web preview and maintains the heading outline of a
 * document open in this view. A read-only close, or a close without saving, unlocks the server
 * part, adds a workflow history row and deletes the local work record and its files; the other
 * close choices keep the local copy. The preview turns the newest server file version into XML,
 * downloads its media, fills an HTML template and opens it. Outline items and heading paragraphs
 * share topic GUIDs, which tie caret moves, clicks and new topics to both. ClearWorkViewMemory
 * nulls the shared state, so it runs last.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;
using BrireVia.Classes;
using BrireVia.Forms;
using SOLVALIN;
using SOLVALIN.MediaWork;
using SOLVALIN.xDocControl;
using SYVORA;
using TelvoNex;
using SystemInfo = TelvoNex.SystemInfo;
using TelvoNex.Helpers.Base;
using TelvoNex.Xaml;
using RenraRo.DocumentParser;
using RenraRo.DocumentParser.Objects;
using NSVCDAL;
using Telerik.Windows.Documents.Model;
using TELNOTIA;
using Newtonsoft.Json;
using Galvetix.Telerik.Extensions.Extensions;
using System.Net;
using SOLVALIN.ConnectionString;

namespace BrireVia.ViewControls
{
    public partial class WorkViewControl : NsUserControlBase, IViewControl
    {
        /// <summary>
        /// A read-only view closes at once. An editable one asks CloseWorkForm how to close and
        /// stays open if the dialog is not approved.
        /// </summary>
        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_isReadOnly)
            {
                // The history row has the current owner role as both source and target role, so
                // ownership does not move. LockedBy is cleared in the same SaveChanges.
                SmartDbContext dc = new SmartDbContext();
                PriemonePart part = dc.PriemoneParts.FirstOrDefault(t => t.ID == _document.PartId);
                if (part != null)
                {
                    WorkflowHistory hist = new WorkflowHistory
                    {
                        PartID = part.ID,
                        UserID = SystemInfo.NsUserInfo.Id,
                        InRole = part.CurrentOwnerRole,
                        ToRole = part.CurrentOwnerRole,
                        Comments = "Peržiūra baigta",
                        ActionDateTime = DateTime.Now,
                        Approve = true
                    };
                    dc.WorkflowHistories.Add(hist);
                    part.LockedBy = null;
                    dc.SaveChanges();
                }

                // The local work record lives in a separate context. It is removed even when
                // deleting its files fails: that failure is only logged, so leftover files do not
                // block the close.
                SmartLdbContext sldb = new SmartLdbContext();
                Work work = sldb.Works.FirstOrDefault(t => t.PartID == _document.PartId);
                if (work != null)
                {
                    try
                    {
                        DeleteDocumentFiles(work);
                    }
                    catch (Exception exc)
                    {
                        Log.WriteLog(LogLevel.Error, "WorkViewControl.closeBtn_Click()",
                            string.Format("{0}", exc.Message));
                    }
                    sldb.Works.Remove(work);
                    sldb.SaveChanges();
                }

                Global.CloseViewControl(_controlId);
                Global.RemoveDocFromList(_controlId);

                // Runs last because it nulls _document, which every earlier step reads.
                ClearWorkViewMemory();
            }
            else
            {
                CloseWorkForm frm = new CloseWorkForm();
                frm.ShowDialog();
                if(frm.Approved)
                {
                    switch (frm.State)
                    {
                        // This is the same release as the read-only close with a different history
                        // comment. The server part is unlocked and the local copy is discarded.
                        case SaveState.DoNotSave:
                            SmartDbContext dc = new SmartDbContext();
                            PriemonePart part = dc.PriemoneParts.FirstOrDefault(t => t.ID == _document.PartId);
                            if (part != null)
                            {
                                part.LockedBy = null;
                                WorkflowHistory hist = new WorkflowHistory
                                {
                                    PartID = part.ID,
                                    UserID = SystemInfo.NsUserInfo.Id,
                                    InRole = part.CurrentOwnerRole,
                                    ToRole = part.CurrentOwnerRole,
                                    Comments = "Redagavimas užbaigtas nesaugojant pakeitimų",
                                    ActionDateTime = DateTime.Now,
                                    Approve = true
                                };
                                dc.WorkflowHistories.Add(hist);
                                dc.SaveChanges();
                            }

                            SmartLdbContext sldb = new SmartLdbContext();
                            Work work = sldb.Works.FirstOrDefault(t => t.PartID == _document.PartId);
                            if (work != null)
                            {
                                try
                                {
                                    DeleteDocumentFiles(work);
                                }
                                catch (Exception exc)
                                {
                                    Log.WriteLog(LogLevel.Error, "WorkViewControl.closeBtn_Click()",
                                        string.Format("{0}", exc.Message));
                                }
                                sldb.Works.Remove(work);
                                sldb.SaveChanges();
                            }

                            Global.CloseViewControl(_controlId);
                            MessageBox.Show("Dokumento pakeitimai neišsaugoti. Serverio versija atrakinta", "Pranešimas", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                        case SaveState.Save:
                            // .Result blocks until Save finishes. On failure the method returns
                            // before the shared cleanup below, so the view stays open and
                            // subscribed and the user can retry.
                            if (!Save(false).Result)
                            {
                                MessageBox.Show("Klaida saugant dokumentą. Bandykite dar kartą.", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            Global.CloseViewControl(_controlId);
                            MessageBox.Show("Dokumentas išsaugotas Jūsų kompiuteryje. Serverio versija užrakinta. Dokumentą redagavimui atsidarysite tik šitame kompiuteryje", "Pranešimas", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                        // Closes without writing anything. The local files and the server lock
                        // stay as they are, as the message tells the user.
                        case SaveState.LeaveLocal:
                            Global.CloseViewControl(_controlId);
                            MessageBox.Show("Dokumentas išsaugotas Jūsų kompiuteryje. Serverio versija užrakinta. Dokumentą redagavimui atsidarysite tik šitame kompiuteryje", "Pranešimas", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                    }
                    // This cleanup is shared by all three choices. Cancelling
                    // _controlTaskTokenSource signals tasks that use this view's token before its
                    // state is nulled.
                    Global.RemoveDocFromList(_controlId);
                    Global.RefreshWorksList();
                    CloseMediaSelectionWindow();
                    _controlTaskTokenSource.Cancel();
                    ClearWorkViewMemory();
                }

            }
        }
        
        /// <summary>
        /// Saves through Save(false) and only reports the outcome; the view stays open either way.
        /// </summary>
        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!Save(false).Result)
            {
                MessageBox.Show("Klaida saugant dokumentą. Bandykite dar kartą.", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            MessageBox.Show("Dokumento pakeitimai išsaugoti kompiuteryje", "Pranešimas", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Exports to a side file first and copies it over the real file only after the export
        /// completes, so a failed export leaves the previous save intact. Example: FilePath
        /// C:\w\d.xaml is written as C:\w\d.xaml_tmp, copied onto C:\w\d.xaml with overwrite, then
        /// the side file is deleted. On failure it returns false instead of throwing.
        /// </summary>
        private bool SaveDocument()
        {
            string newPath = _document.FilePath + "_tmp";
            try
            {
                GlobalStopwatch.RestartStopwatch();
                // The provider is shared by every open view, so this view's folder and GUID are set
                // right before each export.
                _xamlProvider.DocumentDir = docFolderPath;
                _xamlProvider.DocumentGuid = _document.FileGuid.ToString();
                using (Stream stream =  File.Open(newPath, FileMode.Create))
                {
                    _xamlProvider.Export(radRichTextBox.Document, stream);
                }
                File.Copy(newPath, _document.FilePath, true);
                File.Delete(newPath);
                GlobalStopwatch.LogEventTime("SaveDocument");
                return true;
            }
            catch (Exception exc)
            {
                // Removes a partial side file. A failure here is logged on its own, and the
                // original exception is still logged below.
                try
                {
                    File.Delete(newPath);
                }
                catch (Exception e)
                {
                    Log.WriteLog(LogLevel.Error, "WorkViewControl.SaveDocument()", "Error on saving document", e);
                }
                
                Log.WriteLog(LogLevel.Error, "WorkViewControl.SaveDocument()", "Error on saving document", exc);
                return false;
            }
        }

        /// <summary>
        /// Serializes the whole xDoc object as XML to MetaPath, replacing the file. The
        /// track-changes flag is copied from the editor first so the metadata records the editor's
        /// current mode. Exceptions are not caught here and reach the caller.
        /// </summary>
        private void SaveMeta()
        {
            GlobalStopwatch.RestartStopwatch();
            _document.IsTrackChangesEnabled = radRichTextBox.IsTrackChangesEnabled;
            XmlSerializer writer = new XmlSerializer(typeof(xDoc));
            StreamWriter file = new StreamWriter(_document.MetaPath);
            writer.Serialize(file, _document);
            file.Close();
            GlobalStopwatch.LogEventTime("SaveMeta");
        }

        /// <summary>
        /// Drops the view's references to the editor, document and provider, then forces a
        /// collection. Unsubscribing first keeps a later save-all from reaching this view after
        /// _document is null.
        /// </summary>
        private void ClearWorkViewMemory()
        {
            Log.WriteLog(LogLevel.Debug, "WorkViewControl.ClearWorkViewMemory()", "Clearing...");
            // A closed view must not save its released document on a later save-all.
            Global.SaveAllUnsavedEvent -= Global_SaveAllUnsavedEvent;
            radRichTextBox = null;
            _lastActiveEditor = null;
            _documentEditor = null;
            _document = null;
            _xamlProvider = null;
            _tab = null;

            // Waits for finalizers queued by earlier collections, then runs a full collection.
            GC.WaitForPendingFinalizers();
            GC.Collect();

            Log.WriteLog(LogLevel.Debug, "WorkViewControl.ClearWorkViewMemory()", "Clearing done.");
        }

        /// <summary>
        /// An editable view first stores its current text through UploadDocumentInternal in preview
        /// mode and stops if that fails. A read-only view previews the server copy as it is. Any
        /// error, including a bad media id or preview server address, is only logged.
        /// </summary>
        private void webPreviewBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_isReadOnly)
                {
                    // Only one media transfer may run at a time, and the preview itself downloads
                    // media below, so it is refused while another transfer is working.
                    if (Global.IsMediaDownloadUploadWorking)
                    {
                        MessageBox.Show("Peržiūra negalima. Vienu metu galima užsakyti tik vieną siuntimo procesą.", "Siuntimas negalimas.", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    //save for preview - with ignore cancellation
                    if (!UploadDocumentInternal(isPreview: true))
                    {
                        return;
                    }
                }

                SmartDbContext dc = new SmartDbContext();
                // Takes the row with the highest Version for the part. If the part has no file
                // row, docFile is null and is passed on as is.
                DocFile docFile = dc.DocFiles.Where(t => t.PartID == _document.PartId).OrderByDescending(t => t.Version).FirstOrDefault();
                XmlDocument xDoc = new RadDocumentToXml(xamlProvider: _xamlProvider).ToXml(doc: docFile, docPath: docFolderPath);

                SaveDocumentMediaToTempFolder(xDoc);

                string baseUrl = string.Format("file:///{0}\\", _document.MediaPath);
                DocumentContentDto documentContentDto = XmlToHtmlParser.GetDocumentContentData(xDoc: xDoc, docId: "preview");
                List<DocumentPartDataDto> parts = XmlToHtmlParser.GetDocumentPartsData(xDoc: xDoc, mediaUrl: baseUrl, mediaThumbnailUrl: baseUrl);

                OpenPreviewHtmlFile(contentData: JsonConvert.SerializeObject(documentContentDto), partsData: JsonConvert.SerializeObject(parts));
            }
            catch (Exception exc)
            {
                Log.WriteLog(LogLevel.Error, "WorkViewControl.webPreviewBtn_Click()", "Klaida generuojant dokumento WEB peržiūrą.", exc);
            }
        }

        /// <summary>
        /// Collects media ids from the XML. For each part element with exactly one ns_attributes
        /// descendant, it looks two levels below that node for elements named images, audios or
        /// videos and reads their id attribute. Each id is kept once, in first-seen order: images
        /// id=5 in two parts plus videos id=7 gives [5, 7]. A missing or non-numeric id throws,
        /// which ends the preview in the caller's catch.
        /// </summary>
        private void SaveDocumentMediaToTempFolder(XmlDocument xDoc)
        {
            List<string> mediaTypes = new List<string>() { "images", "audios", "videos" };
            List<int> ids = new List<int>();
            var partNodes = xDoc.GetElementsByTagName("part");
            foreach (XmlElement partNode in partNodes)
            {
                var nsAttributesNodes = partNode.GetElementsByTagName("ns_attributes");
                if (nsAttributesNodes.Count == 1)
                {
                    var childNodes = nsAttributesNodes[0].ChildNodes;
                    foreach (XmlNode node in childNodes)
                    {
                        if (node.HasChildNodes)
                        {
                            foreach (XmlNode child in node.ChildNodes)
                            {
                                if (mediaTypes.Contains(child.Name) && child.Attributes != null)
                                {
                                    string idRaw = child.Attributes["id"].Value;
                                    int id = int.Parse(idRaw);
                                    if (!ids.Contains(id))
                                        ids.Add(id);
                                }
                            }
                        }
                    }
                }
            }

            // With no media, the download dialog is not shown.
            if (!ids.Any())
                return;

            // The dialog is modal, so the preview continues only after the download window closes.
            MultipleMediaDownloadForm form = new MultipleMediaDownloadForm(ids, _document.MediaPath, MediaDataDownloadTypeEnum.ForPreview);
            form.ShowDialog();
        }

        /// <summary>
        /// Copies the preview template into the document's media folder under the template's own
        /// file name, replacing four placeholders, then starts the copy. The copy is rewritten on
        /// every preview.
        /// </summary>
        private void OpenPreviewHtmlFile(string contentData, string partsData)
        {
            string url = GetPreviewUrl();
            var srcFile = Global.GetDocumentPreviewHtmlPath();
            var htmlTempFile = string.Format("{0}\\{1}", _document.MediaPath, Path.GetFileName(srcFile));

            StreamReader sourceReader = new StreamReader(srcFile);
            StreamWriter destinationWriter = new StreamWriter(htmlTempFile);
            string line;
            string uniqueGuid = Guid.NewGuid().ToString();
            // Placeholders are replaced line by line, so one split across two template lines stays
            // unreplaced. Write is used rather than WriteLine, so the copy's lines are joined
            // without line breaks. The GUID is new on each preview.
            while ((line = sourceReader.ReadLine()) != null)
            {
                line = line.Replace("[_url_]", url);
                line = line.Replace("[_contentData_]", contentData);
                line = line.Replace("[_partsData_]", partsData);
                line = line.Replace("[_guid_]", uniqueGuid);
                destinationWriter.Write(line);
            }

            sourceReader.Close();
            destinationWriter.Close();
            System.Diagnostics.Process.Start(htmlTempFile);
        }

        /// <summary>
        /// Uses the rows for the user's client, or the rows with no client if the client has none.
        /// The first internal row wins if it allows connection and its ServerIp passes
        /// IpHelper.IsLanIp. Otherwise the first external row is used if it allows connection;
        /// otherwise the result is an empty string. Example: if the internal row has
        /// AllowConnection false, the external Url is returned.
        /// </summary>
        private string GetPreviewUrl()
        {
            VcDbContext dc = new VcDbContext();
            List<ClientPreview> previewUrls = dc.ClientPreviews.Where(p => p.ClientId == SystemInfo.NsUserInfo.VcClientId).ToList();
            previewUrls = previewUrls.Any() ? previewUrls : dc.ClientPreviews.Where(p => p.ClientId == null).ToList();
            ClientPreview preview = previewUrls.FirstOrDefault(p => p.IsInternal);
            // IPAddress.Parse runs only after both earlier checks pass. It throws FormatException
            // for an empty or malformed ServerIp, which ends the preview in the caller's catch.
            if (preview != null && preview.AllowConnection && IpHelper.IsLanIp(IPAddress.Parse(string.Format("{0}", preview.ServerIp))))
            {
                return preview.Url;
            }

            // Only the first external row is checked; a later external row that allows connection
            // is not tried.
            ClientPreview externalPreview = previewUrls.FirstOrDefault(p => !p.IsInternal);
            return (externalPreview != null && externalPreview.AllowConnection) ? externalPreview.Url : "";
        }

        /// <summary>
        /// Accessor over vb. Code here goes through PartTopicTreeExpandBackLog, which creates the
        /// dictionary on first access.
        /// </summary>
        private Dictionary<int, string> _partTopicTreeExpandBackLog { get { return vb; } set { vb = value; } }
        /// <summary>
        /// Maps each tree depth to the GUID of the topic last visited at that depth by
        /// FindDocumentPartTopicTreeItem; after a match those entries give the ancestor path.
        /// Nothing here clears it, so deeper keys from earlier searches stay until overwritten.
        /// </summary>
        private Dictionary<int, string> PartTopicTreeExpandBackLog
        {
            get
            {
                if (_partTopicTreeExpandBackLog == null)
                    _partTopicTreeExpandBackLog = new Dictionary<int, string>();

                return _partTopicTreeExpandBackLog;
            }
            set
            {
                _partTopicTreeExpandBackLog = value;
            }
        }

        /// <summary>
        /// Syncs the outline to the caret: the tag of the inline under the caret names a topic,
        /// which is selected and whose ancestors are expanded. An untagged inline, or a tree
        /// without items, leaves the outline unchanged.
        /// </summary>
        private void WorkWithTopicTreeOnCarretPositionChange()
        {
            Inline currInLine = radRichTextBox.Document.CaretPosition.GetCurrentInline();

            if (currInLine == null || string.IsNullOrEmpty(currInLine.Tag))
                return;
            
            var topics = topicTree.ItemsSource as IEnumerable<xDocPartTopic>;
            if (topics == null)
                return;

            // Drops the first six characters, the length of the topic_ prefix used in
            // partTopicTree_MouseUp: topic_3f2a... gives 3f2a.... A tag shorter than six
            // characters throws ArgumentOutOfRangeException.
            string guid = currInLine.Tag.Substring(6);
            xDocPartTopic newTopicSelection = FindDocumentPartTopicTreeItem(topics, guid);

            if (newTopicSelection == null)
                return;

            // The search above must run before the expansion, because it fills the backlog that
            // ExpandPartsTopicTree reads.
            newTopicSelection.IsSelected = true;

            ExpandPartsTopicTree(topics: topics, newTopicSelection: newTopicSelection);
            
        }

        /// <summary>
        /// Depth-first search by GUID string that records each visited topic in the backlog before
        /// comparing it. Example with A{A1, A2} and B{B1}, searching B1: A sets 1→A, A1 then A2 set
        /// 2→A1 and 2→A2, B sets 1→B, and B1 sets 2→B1 and matches, leaving {1: B, 2: B1}. Returns
        /// null if nothing matches.
        /// </summary>
        private xDocPartTopic FindDocumentPartTopicTreeItem(IEnumerable<xDocPartTopic> topics, string guid)
        {
            xDocPartTopic topic = null;
            foreach (xDocPartTopic t in topics)
            {
                if (PartTopicTreeExpandBackLog.ContainsKey(t.DepthLevel))
                    PartTopicTreeExpandBackLog[t.DepthLevel] = t.GUID.ToString();
                else
                    PartTopicTreeExpandBackLog.Add(t.DepthLevel, t.GUID.ToString());

                if (t.GUID.ToString() == guid)
                    topic = t;
                else if (t.PartsTopics != null && t.PartsTopics.Any())
                    topic = FindDocumentPartTopicTreeItem(t.PartsTopics, guid);

                if (topic != null)
                {
                    break;
                }
            }
            return topic;
        }

        /// <summary>
        /// Walks the tree along the recorded path and expands ancestors of the selected topic. In
        /// the B1 example, A is not in the backlog, B matches and is expanded, and in B's children
        /// B1 ends the loop without being expanded.
        /// </summary>
        private void ExpandPartsTopicTree(IEnumerable<xDocPartTopic> topics, xDocPartTopic newTopicSelection)
        {
            foreach (var t in topics)
            {
                if (t.GUID == newTopicSelection.GUID)
                    break;

                // A topic counts only if the backlog holds both its depth and its GUID, so another
                // topic at the same depth, such as A when searching B1, is skipped.
                if (PartTopicTreeExpandBackLog.Contains(new KeyValuePair<int, string>(t.DepthLevel, t.GUID.ToString())))
                {
                    t.IsExpanded = true;
                    // Descent stops when this topic's depth equals the key of the backlog's last
                    // enumerated entry; its children are then not walked.
                    if (PartTopicTreeExpandBackLog.Last().Key == t.DepthLevel)
                    {
                        break;
                    }
                    if (t.PartsTopics != null && t.PartsTopics.Any())
                        ExpandPartsTopicTree(t.PartsTopics, newTopicSelection);
                }
            }
        }

        /// <summary>
        /// Looks for the heading paragraph tagged topic_ plus the clicked topic's GUID. Only direct
        /// section children whose style name contains heading, in any letter case, are searched; if
        /// none matches, nothing happens.
        /// </summary>
        private void partTopicTree_MouseUp(object sender, MouseButtonEventArgs e)
        {
            xDocPartTopic selectedTopic = topicTree.SelectedItem as xDocPartTopic;
            if (selectedTopic == null)
                return;
            
            SectionCollection sections = radRichTextBox.Document.Sections;
            foreach (Section section in sections)
            {
                var paragraphs = section.Children.Where(p => p.Style != null && p.Style.Name.ToLower().Contains("heading"));
                foreach (DocumentElement docEl in paragraphs)
                {
                    Paragraph par = docEl as Paragraph;
                    if (par == null || string.IsNullOrEmpty(par.Tag))
                        continue;

                    if (par.Tag != string.Format("topic_{0}", selectedTopic.GUID))
                        continue;

                    // Moves the caret to the document end, then to the heading's first inline, and
                    // focuses the editor so typing continues there; a topic with children is
                    // expanded.
                    radRichTextBox.Document.CaretPosition.MoveToLastPositionInDocument();
                    radRichTextBox.Document.CaretPosition.MoveToInline(par.Inlines.First);
                    if(selectedTopic.PartsTopics.Any())
                        selectedTopic.IsExpanded = true;
                    radRichTextBox.Focus();
                    return;
                }
            }
        }

        /// <summary>
        /// Inserts headings in pre-order, parent before children, so the text follows the outline;
        /// depth is passed one lower, so depth 1 becomes level 0. Each recursion has its own catch,
        /// so an error skips only the rest of that list and the caller moves on to the next
        /// sibling.
        /// </summary>
        private void CreateTopics(Section section, ObservableCollection<xDocPartTopic> topics)
        {
            try
            {
                foreach (xDocPartTopic topic in topics)
                {
                    _documentEditor.InsertTopicParagraph(section, topic.DepthLevel - 1, topic.Number, topic.TopicHeader,
                        topic.GUID.ToString());
                    if (topic.PartsTopics.Any())
                    {
                        CreateTopics(section, topic.PartsTopics);
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.CreateTopics()",
                    string.Format("{0}", exc.Message));
            }
        }

        /// <summary>
        /// Stores the outline as new TopicTree rows and returns the new head's ID. The head copies
        /// the title, number, GuidID, ParentID and author of the part's current head; the existing
        /// rows are not changed here. Top-level topics become children of the new head, authored by
        /// the current user.
        /// </summary>
        private int BuildTopicTree(PriemonePart part)
        {
            SmartDbContext dc = new SmartDbContext();
            // If the part has no TopicTree, the property reads below throw NullReferenceException.
            TopicTree existingTopicTreeHead = part.TopicTree;
            TopicTree newHead = new TopicTree
            {
                TopicTitle = existingTopicTreeHead.TopicTitle,
                TopicNumber = existingTopicTreeHead.TopicNumber,
                GuidID = existingTopicTreeHead.GuidID,
                ParentID = existingTopicTreeHead.ParentID,
                AuthorID = existingTopicTreeHead.AuthorID
            };
            // Each row is saved on its own because its generated ID is the ParentID of its
            // children. Example: the head is saved as 40, a topic as 41, and its subtopics get
            // ParentID 41.
            dc.TopicTrees.Add(newHead);
            dc.SaveChanges();
            foreach (xDocPartTopic topic in _document.PartsTopics)
            {
                TopicTree p = new TopicTree
                {
                    TopicTitle = topic.TopicHeader,
                    TopicNumber = topic.Number,
                    GuidID = topic.GUID.ToString(),
                    AuthorID = SystemInfo.NsUserInfo.Id,
                    ParentID = newHead.ID
                };
                dc.TopicTrees.Add(p);
                dc.SaveChanges();
                if (topic.PartsTopics.Any())
                {
                    SaveSubTopics(p.ID, topic.PartsTopics);
                }
            }

            return newHead.ID;
        }

        /// <summary>
        /// Recurses depth-first, passing each saved row's ID as the next ParentID. Rows are
        /// committed one at a time, so a failure part-way leaves the earlier rows saved.
        /// </summary>
        private void SaveSubTopics(int parentId, ObservableCollection<xDocPartTopic> topics)
        {
            SmartDbContext dc = new SmartDbContext();
            foreach (xDocPartTopic topic in topics)
            {
                TopicTree p = new TopicTree
                {
                    TopicTitle = topic.TopicHeader,
                    TopicNumber = topic.Number,
                    GuidID = topic.GUID.ToString(),
                    AuthorID = SystemInfo.NsUserInfo.Id,
                    ParentID = parentId
                };
                dc.TopicTrees.Add(p);
                dc.SaveChanges();
                if (topic.PartsTopics.Any())
                {
                    SaveSubTopics(p.ID, topic.PartsTopics);
                }
            }
        }

        /// <summary>
        /// Adds a topic numbered in AddEditNewTopicPart, first into the text at an anchor topic,
        /// then into the outline. Nothing happens without a selection, or if the dialog ends
        /// without NeedToSave.
        /// </summary>
        private void topicAddBtn_Click(object sender, RoutedEventArgs e)
        {
            xDocPartTopic selectedTopic = topicTree.SelectedItem as xDocPartTopic;
            var topics = topicTree.ItemsSource as IEnumerable<xDocPartTopic>;

            if (selectedTopic == null || topics == null) return;

            xDocPartTopic newPartTopic = new xDocPartTopic { GUID = Guid.NewGuid() };

            var posibleNumbers = SetPosibleTopicNumbers(topics.ToList(), selectedTopic);
            AddEditNewTopicPart addEditNewTopicPart =
                    new AddEditNewTopicPart(newPartTopic, posibleNumbers, false);
            addEditNewTopicPart.ShowDialog();

            if (addEditNewTopicPart.NeedToSave)
            {
                string newTopicGuid;
                xDocPartTopic lastPartTopic;

                // Picks the GUID InsertNewTopic uses as its anchor. A topic with children is
                // anchored past the topic GetLastChildOfTopic returns, so the new heading does not
                // separate the selected topic from its subtopics.
                if (IsSelectedTopicLast(topics.ToList(), selectedTopic))
                {
                    // on this case new topic is added to the last element on the doc
                    newTopicGuid = selectedTopic.GUID.ToString();
                }
                else if (IsSelectedTopicFirst(topics.ToList(), selectedTopic) && addEditNewTopicPart.SelectedNumber.Id < 0)
                {
                    newTopicGuid = selectedTopic.GUID.ToString();
                }
                else if (selectedTopic.PartsTopics.Any())
                {
                    // on this case new topic is added to the next on the last child
                    lastPartTopic = GetLastChildOfTopic(selectedTopic);
                    newTopicGuid = GetNextElement(lastPartTopic.GUID.ToString());
                }
                else
                {
                    // on this case new topic is added to the next on this topic
                    newTopicGuid = GetNextElement(selectedTopic.GUID.ToString());
                }

                // Text first, then outline; both receive the same newPartTopic and its GUID.
                InsertNewTopic(newTopicGuid, selectedTopic, newPartTopic, addEditNewTopicPart.SelectedNumber);
                InsertNewTopicToTopicTree(selectedTopic, newPartTopic, addEditNewTopicPart.SelectedNumber);
            }
        }

        private void InsertNewTopicToTopicTree(xDocPartTopic selectedTopic, xDocPartTopic newTopic, DocumentTopicEditDto newNumber)
        {
            // Negative Id inserts at the selected topic's index in the top-level list, so it lands
            // before it; equal depth inserts right after it as a sibling at any nesting; greater
            // depth appends it as the last child; a lower depth (an unnumbered topic below a nested
            // last topic) appends it to the top level, as the text puts it at the end.
            if (newNumber.Id < 0)
            {
                // selectedTopic must be in the top-level list. For a nested topic IndexOf returns
                // -1, which is not a valid insert position.
                InsertTopicToTopicTree(_document.PartsTopics, _document.PartsTopics.IndexOf(selectedTopic), newTopic);
            }
            else if (newNumber.DepthLevel == selectedTopic.DepthLevel)
            {
                FindAndAddTopicAfter(_document.PartsTopics, selectedTopic, newTopic);
            }
            else if (newNumber.DepthLevel > selectedTopic.DepthLevel) //on this case add as child
            {
                // The parent is expanded so the new child is visible.
                selectedTopic.PartsTopics.Add(newTopic);
                selectedTopic.IsExpanded = true;
            }
            else
            {
                _document.PartsTopics.Add(newTopic);
            }
        }

        /// <summary>
        /// Searches depth-first, by reference, for the selected topic and inserts the new one right
        /// after it in whichever list holds it. Example: S at index 1 of [X, S, Y] gives [X, S,
        /// new, Y]. If the selected topic is not found, nothing is added.
        /// </summary>
        private void FindAndAddTopicAfter(IList<xDocPartTopic> list, xDocPartTopic selected, xDocPartTopic newItem)
        {
            foreach (xDocPartTopic topic in list)
            {
                if (topic == selected)
                {
                    // The break is needed: with List or ObservableCollection, inserting into the
                    // list being enumerated makes the next foreach step throw
                    // InvalidOperationException. A match found by the recursion inserts into a
                    // child list, so this loop's own enumeration is not disturbed.
                    InsertTopicToTopicTree(list, list.IndexOf(topic) + 1, newItem);
                    break;
                }
                if (topic.PartsTopics.Any())
                {
                    FindAndAddTopicAfter(topic.PartsTopics, selected, newItem);
                }
            }
        }

        /// <summary>
        /// An index equal to the list's count appends, so index 3 in a three-item list adds at the
        /// end.
        /// </summary>
        private void InsertTopicToTopicTree(IList<xDocPartTopic> list, int index, xDocPartTopic newItem)
        {
            list.Insert(index, newItem);
        }
    }
}
