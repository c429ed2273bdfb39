/*
 * Uploads an edited document from the work view to the server and builds display data for media
 * items. uploadBtn_Click calls UploadDocumentInternal, which saves the document twice, raises its
 * version and shows an upload dialog. It then writes a revision-statistics row, a workflow history
 * entry, pending comment changes and links between this version and its embedded media to the
 * server database through SmartDbContext. After a non-preview upload, the local copy is removed
 * from SmartLdbContext and from disk, and the button handler closes the view. CountMedia feeds the
 * statistics, and GetMediaMetaInfo builds a MediaMeta with a type label, a fallback thumbnail and
 * a readable file size.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using BrireVia.Forms;
using Galvetix.Telerik.Extensions;
using SOLVALIN;
using SOLVALIN.xDocControl;
using SYVORA;
using TelvoNex;
using SystemInfo = TelvoNex.SystemInfo;
using TelvoNex.Helpers.Base;
using TELNOTIA;
using Telerik.Windows.Documents.Model;
using System.Windows.Forms;
using System.Windows.Interop;
using Galvetix.Telerik.Extensions.DataObjects;
using Newtonsoft.Json;
using SOLVALIN.MediaWork;


namespace BrireVia.ViewControls
{
    /// <summary>
    /// Логика взаимодействия для WorkViewControl.xaml
    /// </summary>
    public partial class WorkViewControl : NsUserControlBase, IViewControl
    {
        #region ======= Служебные методы =========
        /// <summary>
        /// Looks up one PartsMedias row by its GUID and returns null when none exists. Only the
        /// listed columns are projected, so nothing else of the row is loaded.
        /// </summary>
        private MediaMeta GetMediaMetaInfo(Guid guid)
        {
            SmartDbContext db = new SmartDbContext();
            var media = db.PartsMedias.Where(pm => pm.GUID == guid).Select(pm => new
            {
                pm.ID,
                pm.MediaName,
                pm.MediaDescription,
                pm.MediaDocText,
                pm.FileName,
                pm.MediaType,
                pm.Thumbnail,
                pm.ShowInWebText
            }).FirstOrDefault();

            if (media == null)
                return null; 
            
            MediaMeta mediaMeta = new MediaMeta()
            {
                MediaId = media.ID,
                Name = media.MediaName,
                Description = media.MediaDescription,
                DocText = media.MediaDocText,
                FileName = media.FileName,
                ThumbData = media.Thumbnail,
                ShowInWebText = media.ShowInWebText
            };

            // The one-letter media type code picks the label and the MetaImageType. CountMedia
            // tallies these same "i", "a" and "v" codes as images, audio and video, and any other
            // code gets MetaImageType.Other.
            switch (media.MediaType)
            {
                case "i":
                    mediaMeta.MediaType = "Paveikslas";
                    mediaMeta.Type = TelvoNex.MediaTypeConverter.ToMetaImageTypeEnum(media.MediaType);
                    break;
                case "a":
                    mediaMeta.MediaType = "Garsas";
                    mediaMeta.Type = TelvoNex.MediaTypeConverter.ToMetaImageTypeEnum(media.MediaType);
                    // Audio and video rows with no stored thumbnail get a built-in icon from the
                    // application resources. The icon is encoded to JPEG bytes so that ThumbData
                    // has the same byte-array form as a stored thumbnail. Images without a
                    // thumbnail keep a null ThumbData.
                    if (media.Thumbnail == null)
                    {
                        var bitmapImage = new BitmapImage(new Uri(@"pack://application:,,,/BrireVia;component/Images/Theme/Media/audio_doc_icon.png"));
                        JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bitmapImage as BitmapSource));
                        using (MemoryStream stream = new MemoryStream())
                        {
                            encoder.Save(stream);
                            mediaMeta.ThumbData = stream.ToArray();
                        }
                    }

                    break;
                case "v":
                    mediaMeta.MediaType = "Video";
                    mediaMeta.Type = TelvoNex.MediaTypeConverter.ToMetaImageTypeEnum(media.MediaType);
                    if (media.Thumbnail == null)
                    {
                        var bitmapImage = new BitmapImage(new Uri(@"pack://application:,,,/BrireVia;component/Images/Theme/Media/video_doc_icon.png"));
                        JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bitmapImage as BitmapSource));
                        using (MemoryStream stream = new MemoryStream())
                        {
                            encoder.Save(stream);
                            mediaMeta.ThumbData = stream.ToArray();
                        }
                    }
                    break;
                
                default:
                    mediaMeta.MediaType = "Nežinomas";
                    mediaMeta.Type = MetaImageType.Other;
                    break;
 
            }
            // The size row is matched on the media's ID, not its GUID. When no row exists,
            // MediaFileSizeDescription is left unset.
            var mediaSizeItem = db.MediaFilesSizes.FirstOrDefault(t => t.ID == media.ID);
            if (mediaSizeItem != null)
            {
                string prefix = "B";
                // Divides by 1024 up to three times and keeps the last unit reached. For example,
                // 1536 bytes gives 1.5 Kb, and 5242880 gives 5120 Kb and then 5 Mb. A null Size
                // counts as 0 and prints as "0 B".
                decimal mediaSize = mediaSizeItem.Size ?? 0;
                if (mediaSize >= 1024)
                {
                    mediaSize /= 1024;
                    prefix = "Kb";
                }
                if (mediaSize >= 1024)
                {
                    mediaSize /= 1024;
                    prefix = "Mb";
                }
                if (mediaSize >= 1024)
                {
                    mediaSize /= 1024;
                    prefix = "Gb";
                }
                // Rounds to two decimals, and midpoint values round to even, which is the
                // Math.Round default for decimal.
                mediaMeta.MediaFileSizeDescription = $"{Math.Round(mediaSize, 2)} {prefix}";
            }


            return mediaMeta;
        }
        #endregion ====================================

        #region ========== Кнопки Ribbon ==========
        /// <summary>
        /// Does nothing while offline. When the upload fails or its dialog does not succeed, the
        /// view stays open and the document stays in the works list.
        /// </summary>
        private void uploadBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Global.IsOffline)
                return;

            if (!UploadDocumentInternal())
                return;
            // This teardown runs only after a successful upload, whose non-preview path has
            // already deleted the local work record and files. The task token is cancelled after
            // the view and media window are closed, and the confirmation message comes last.
            Global.RemoveDocFromList(_controlId);
            Global.RefreshWorksList();

            Global.CloseViewControl(_controlId);
            CloseMediaSelectionWindow();
            _controlTaskTokenSource.Cancel();
            ClearWorkViewMemory();

            System.Windows.MessageBox.Show("Dokumentas išsaugotas ir įkeltas į serverį", "Pranešimas", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        

        /// <summary>
        /// With isPreview true, the part's lock held by the current user is kept and the history
        /// comment names a web preview. The local work record, its users and its files also stay in
        /// place. Returns false only when a save fails or the upload dialog reports no success.
        /// Errors while writing statistics are logged and do not stop the upload.
        /// </summary>
        private bool UploadDocumentInternal(bool isPreview = false)
        {
            GlobalStopwatch.RestartStopwatch();
            // Blocks on the save task, so the UI thread waits until saving finishes. The first save
            // writes new images into the media folder, where PreprocessBeforeUpload uploads them from.
            if (!Save().Result || !Save(PreprocessBeforeUpload()).Result)
            {
                System.Windows.MessageBox.Show("Klaida saugant dokumentą. Bandykite dar kartą.", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            SmartDbContext db = new SmartDbContext();
            SmartLdbContext localDb = new SmartLdbContext();
            // The version is raised before the dialog so that DocFileUploadForm uploads under the
            // new number. It is lowered again if the dialog does not succeed, so an unsuccessful
            // upload leaves the version as it was.
            _document.Version++;
            DocFileUploadForm form = new DocFileUploadForm(_document.FilePath, _document.PartId, _document.Version, _document.IsTrackChangesEnabled);
            form.ShowDialog();
            if (!form.Success)
            {
                _document.Version--;
                return false;
            }

            var part = db.PriemoneParts.FirstOrDefault(t => t.ID == _document.PartId);
            if (part.LockedBy == SystemInfo.NsUserInfo.Id && !isPreview)
                part.LockedBy = null;
            
            // The uploaded version is recorded even when the part is no longer locked by the
            // current user; only this user's lock is cleared, and only when isPreview is false,
            // so a preview upload keeps the lock.
            part.apimtysTipasID = 3;
            // The part's changes, including this topic tree result and the lock change, are
            // persisted by the next SaveChanges call on db.
            part.TopicTreeID = this.BuildTopicTree(part);

           

            //Count characters
            try
            {
                // The new revision number is one past the highest existing one for this part. With
                // revisions up to 4 the new row gets 5, and with none it gets 1. A missing project
                // or author is stored as 0.
                var oldRedaction = db.Redactions.Where(t => t.part_id == part.ID).OrderByDescending(t => t.redaction_Nr).FirstOrDefault();
                var oldRedactionNumber = 0;
                if (oldRedaction != null)
                {
                    oldRedactionNumber = oldRedaction.redaction_Nr;
                }

                CountMedia(out int imageCount, out int audioCount, out int videoCount);
                
                // Page, word, character and paragraph counts come from the editor's document
                // statistics. Tables are counted over all table elements in the document, and the
                // media counts come from CountMedia.
                Redaction newRed = new Redaction()
                {
                    part_id = part.ID,
                    project_ID = part.project_id.HasValue ? part.project_id.Value : 0,
                    redaction_Nr = oldRedactionNumber + 1,
                    author_ID = part.author_id.HasValue ? part.author_id.Value : 0,
                    Red_date = DateTime.Now,
                    pages_count = radRichTextBox.Document.GetStatisticsInfo().PagesCount,
                    words_count = radRichTextBox.Document.GetStatisticsInfo().WordsCount,
                    Letters_Count = radRichTextBox.Document.GetStatisticsInfo().CharactersCount,
                    par_count = radRichTextBox.Document.GetStatisticsInfo().ParagraphsCount,
                    tables_count = radRichTextBox.Document.EnumerateChildrenOfType<Telerik.Windows.Documents.Model.Table>().Count(),
                    images_count = imageCount,
                    video_count = videoCount,
                    audio_count = audioCount,
                    
                    
                };
                db.Redactions.Add(newRed);
                // InRole and ToRole are the same role, so the entry records an approved upload
                // rather than a hand-over between roles.
                WorkflowHistory history = new WorkflowHistory
                {
                    PartID = part.ID,
                    UserID = SystemInfo.NsUserInfo.Id,
                    InRole = part.CurrentOwnerRole,
                    ToRole = part.CurrentOwnerRole,
                    Comments = isPreview ? "Web peržiūros generavimas" : "Pakeitimų įkėlimas",
                    ActionDateTime = DateTime.Now,
                    Approve = true
                };
                db.WorkflowHistories.Add(history);
                db.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "WorkViewControl.UploadDocumentInternal", "Error saving stats", ex);
            }

            // The list is copied before the loop, and each comment's state is written back inside
            // it. Every insert, edit or deletion is saved with its own SaveChanges call.
            List<xDocComment> commentsToSave = _tempComentsList.ToList();
            foreach (var comment in commentsToSave)
            {
                if (comment.State == CommentState.New)
                {
                    Comment addedComment = new Comment();

                    addedComment.BookMarkID = comment.AnnotationId;
                    addedComment.CommentedText = comment.CommentedText;
                    addedComment.CommentEnd = comment.CommentEnd;
                    addedComment.CommentIndex = comment.CommentIndex;
                    addedComment.CommentStart = comment.CommentStart;
                    addedComment.Guid = comment.Guid;
                    addedComment.NeedPMAdvice = comment.NeedPmAdvice;
                    addedComment.ParentGuid = comment.ParentGuid;
                    addedComment.ParentID = comment.ParentId == null ? (long?)null : (long)comment.ParentId;
                    addedComment.PartID = part.ID;
                    addedComment.PMResolved = comment.PmResolved;
                    addedComment.Text = comment.Text;
                    addedComment.UserID = comment.Author.Id;
                    addedComment.UserRoleCode = comment.Author.RoleId;
                    addedComment.UserRoleName = comment.Author.RoleName;
                    addedComment.Date = comment.Date;
                    addedComment.IsDeleted = false;
                    db.Comments.Add(addedComment);
                    db.SaveChanges();
                }
                if (comment.State == CommentState.Edited)
                {
                    // Edited comments are matched by Guid. If no server row has that Guid, the
                    // edit is not written, yet the state is still set to Unchanged below.
                    Comment existing = db.Comments.FirstOrDefault(t => t.Guid == comment.Guid);

                    if (existing != null)
                    {
                        existing.BookMarkID = comment.AnnotationId;
                        existing.CommentedText = comment.CommentedText;
                        existing.CommentEnd = comment.CommentEnd;
                        existing.CommentIndex = comment.CommentIndex;
                        existing.CommentStart = comment.CommentStart;
                        existing.Guid = comment.Guid;
                        existing.NeedPMAdvice = comment.NeedPmAdvice;
                        existing.ParentGuid = comment.ParentGuid;
                        existing.ParentID = comment.ParentId == null ? (long?)null : (long)comment.ParentId;
                        existing.PartID = part.ID;
                        existing.PMResolved = comment.PmResolved;
                        existing.Text = comment.Text;
                        existing.UserID = comment.Author.Id;
                        existing.UserRoleCode = comment.Author.RoleId;
                        existing.UserRoleName = comment.Author.RoleName;
                        existing.Date = comment.Date;
                        existing.IsDeleted = false;
                        db.SaveChanges();
                    }
                }
                if (comment.State == CommentState.Deleted)
                {
                    // Deletion is soft: every row with the Guid is flagged IsDeleted and stays in
                    // the table.
                    var itemsToDelete = db.Comments.Where(t => t.Guid == comment.Guid).ToList();
                    foreach (var item in itemsToDelete)
                    {
                        if (item != null)
                        {
                            item.IsDeleted = true;
                        }

                    }
                    db.SaveChanges();
                }
                // Written now, so a later upload of this still open document (after a web
                // preview) does not insert or delete it again.
                comment.State = CommentState.Unchanged;
            }
            

            // Collects the GUIDs of media embedded in the document, from inline images and from
            // the inline image inside each floating block. Tags that do not convert to a DTO with
            // a valid GUID are skipped by the empty catch.
            List<Guid> mediaGuids = new List<Guid>();
            foreach (var element in radRichTextBox.Document.EnumerateChildrenOfType<ImageInline>())
            {
                try
                {
                    mediaGuids.Add(new Guid(RadDocumentMediaTagHelper.ToDto(element.Tag).Guid));
                }
                catch { }
                
            }
            foreach (var element in radRichTextBox.Document.EnumerateChildrenOfType<FloatingImageBlock>())
            {
                try
                {
                    mediaGuids.Add(new Guid(RadDocumentMediaTagHelper.ToDto(element.ImageInline.Tag).Guid));
                }
                catch { }
            }

            // Because the query filters with Contains, each matching PartsMedias row is selected
            // once, even if the same media appears several times in the document. Each one gets a
            // DocMedia row tying it to this part and the version just uploaded.
            var mediaIds = db.PartsMedias.Where(p => mediaGuids.Contains(p.GUID)).Select(p => p.ID);
            foreach (var mediaId in mediaIds)
            {
                db.DocMedias.Add(new DocMedia() { PartId = _document.PartId, Version = _document.Version, PartMediaId = mediaId });
            }

            db.SaveChanges();



            // Local cleanup happens only for a non-preview upload. The part's WorkUsers rows are
            // removed first, then the local Work record together with its files.
            if (!isPreview)
            {
                var workUsers = localDb.WorkUsers.Where(t => t.PartID == part.ID).ToList();
                foreach (var item in workUsers)
                {
                    localDb.WorkUsers.Remove(item);
                }
                localDb.SaveChanges();
            }

            if (!isPreview)
            {
                var localItem = localDb.Works.FirstOrDefault(t => t.PartID == _document.PartId);
                if (localItem != null)
                {
                    // The file paths are read from the record before it is removed from the local
                    // context.
                    DeleteDocumentFiles(localItem);
                    localDb.Works.Remove(localItem);
                }

                localDb.SaveChanges();
            }
            // Logs the time since the stopwatch restart at the top, covering both saves, the
            // dialog and the database writes.
            GlobalStopwatch.LogEventTime("UploadDocument");
            return true;
        }

        /// <summary>
        /// Tallies embedded media by the Type of each element's tag DTO. Elements whose tag yields
        /// no DTO, and types other than "i", "a" and "v", are not counted.
        /// </summary>
        private void CountMedia(out int imgCount, out int audCount, out int vidCount)
        {
            var imageCount = 0;
            var audioCount = 0;
            var videoCount = 0;
            foreach (var inlineImage in radRichTextBox.Document.EnumerateChildrenOfType<ImageInline>())
            {
                var media = RadDocumentMediaTagHelper.ToDto(inlineImage.Tag);
                if (media == null)
                    continue;
                switch (media.Type)
                {
                    case "i":
                        imageCount++;
                        break;
                    case "a":
                        audioCount++;
                        break;
                    case "v":
                        videoCount++;
                        break;
                }
            }
            // Floating blocks are read from the block's own Tag. The media-link collection in
            // UploadDocumentInternal reads the Tag of the block's inner ImageInline instead.
            foreach (var floatingImageBlock in radRichTextBox.Document.EnumerateChildrenOfType<FloatingImageBlock>())
            {
                var media = RadDocumentMediaTagHelper.ToDto(floatingImageBlock.Tag);
                if (media == null)
                    continue;
                switch (media.Type)
                {
                    case "i":
                        imageCount++;
                        break;
                    case "a":
                        audioCount++;
                        break;
                    case "v":
                        videoCount++;
                        break;
                }
            }
            imgCount = imageCount;
            audCount = audioCount;
            vidCount = videoCount;
        }

        /// <summary>
        /// Removes the local document file, its meta file and the media folder. Directory.Delete
        /// with true removes the folder together with all the files and subfolders in it.
        /// </summary>
        private void DeleteDocumentFiles(Work localItem)
        {
            File.Delete(localItem.LocalFilePath);
            File.Delete(localItem.MetaFilePath);
            Directory.Delete(localItem.MediaFilePath, true);
        }
        #endregion ============================

    }
}
