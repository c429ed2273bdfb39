/*
 * Shows the images, audio and video attached to one work part in a media panel. It lets the user
 * upload, delete, open and edit the metadata of those items, and gives the host its own ribbon
 * tab. The constructor fixes the part id and read-only state and builds that tab. The tab's
 * handlers upload files, mark rows deleted or rewrite their metadata straight in the PartsMedia
 * table. Which kind is on screen is held in _mediaTypeDisplayed, and each refresh method runs only
 * for that kind. All refreshes go through UpdateMediaInternal, which downloads thumbnails through
 * a modal form, marks which media documents use and loads the panel. _data keeps the last loaded
 * list so deletions can be applied locally, and because every change is written at once the
 * IViewControl save members have nothing to do.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using BrireVia.Classes;
using BrireVia.Controls;
using BrireVia.CustomControls;
using BrireVia.Forms;
using BrireVia.MainViewControls;
using SOLVALIN;
using SOLVALIN.MediaWork;
using SOLVALIN.Workflow;
using SYVORA;
using TelvoNex;
using HelpProvider = TelvoNex.HelpProvider;
using TelvoNex.Helpers.Base;
using Telerik.Windows.Controls;
using MessageBox = System.Windows.MessageBox;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;

namespace BrireVia.ViewControls
{
    public partial class WorkMediasControl : NsUserControlBase, IViewControl
    {
        /// <summary>
        /// Format string for the count label; {0} receives the number of items in _data, filled in
        /// by SetMediaCount.
        /// </summary>
        private const string _mediaCountLabelTemplate = "Iš viso media failų: {0}";

        /// <summary>
        /// Host-assigned id set through ControlId; closeBtn_Click passes it to Global to remove and
        /// close this view, so it must be set before the tab's close button is used.
        /// </summary>
        private string _controlId;
        /// <summary>
        /// The part whose media is shown; its owner role and IsTextMedia decide whether upload and
        /// delete are enabled, and TabControl uses its title for the header.
        /// </summary>
        private readonly MyWorksItem _priemonePart;
        private readonly int _partId;
        /// <summary>
        /// When true, upload, delete and edit-info are all disabled and the tab header carries the
        /// read-only suffix.
        /// </summary>
        private readonly bool _isReadOnly;
        /// <summary>
        /// Single tab instance built once in CreateTab and handed to the host through TabControl;
        /// its Tag mirrors ControlId.
        /// </summary>
        private readonly RadRibbonTab _tab = new RadRibbonTab();
        /// <summary>
        /// Which media kind the panel currently shows. It stays Undefined until one of the images,
        /// audio or video handlers runs, and while it does, UpdateImages, UpdateAudio and
        /// UpdateVideo all return without loading anything.
        /// </summary>
        private MediaTypeDisplayed _mediaTypeDisplayed = MediaTypeDisplayed.Undefined;
        /// <summary>
        /// Set by uploadBtn_Click for each media kind found among the chosen files and read by
        /// UpdateMediaDataOnUploadSuccess to pick the lists to refresh; all three are reset at the
        /// start of every upload.
        /// </summary>
        private bool _updateImagesList;
        private bool _updateAudioList;
        private bool _updateVideoList;

        /// <summary>
        /// Last list loaded into the panel. UpdateMediaInternal replaces it, and UpdateAfterDelete
        /// removes deleted entries from it so the panel can be redrawn without another download.
        /// </summary>
        private List<ViewMediaData> _data = new List<ViewMediaData>();

        public WorkMediasControl(MyWorksItem priemonePart, bool isReadOnly)
        {
            InitializeComponent();

            _priemonePart = priemonePart;
            // A text-media row carries its text part's id negated; every query, refresh and upload
            // here uses the part's own id. The caller's item keeps its id, under which it is listed.
            _partId = priemonePart.IsTextMedia ? -priemonePart.Id : priemonePart.Id;
            _isReadOnly = isReadOnly;

            // The tab is built only after the fields are set, because CreateTab reads
            // _priemonePart and _isReadOnly to enable or disable its buttons.
            CreateTab();

            // Double-clicking an item opens it in a download form through the handler below.
            mediaViewPanel.MediaItemDoubleClickedEvent += mediaViewPanel_MediaItemDoubleClickedEvent;


            HelpProvider.Help.SetKeyword(this, "mediadok");
        }

        private void mediaViewPanel_MediaItemDoubleClickedEvent(MediaItem item)
        {
            // Looks up the clicked item's row by id and downloads the file into a temporary
            // subfolder through a non-modal SingleMediaDownloadForm; if no row matches, nothing
            // happens.
            using (var context = new SmartDbContext(false))
            {
                var mediaInfo = context.PartsMedias
                    .Where(m => m.ID == item.Id)
                    .Select(m => new
                    {
                        m.ID,
                        m.FileName,
                        m.MediaType
                    })
                    .FirstOrDefault();

                if (mediaInfo != null)
                {
                    // Only non-image media are refused while Global.IsMediaDownloadUploadWorking
                    // is set. An image opens even when another transfer is running. A refusal
                    // shows a warning and returns before any form is created.
                    if (mediaInfo.MediaType != "i")
                    {
                        if (Global.IsMediaDownloadUploadWorking)
                        {
                            MessageBox.Show("Vienu metu galima užsakyti tik vieną siuntimo procesą.",
                                "Siuntimas negalimas.",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }

                    var folder = Global.GetSubTmpFolder();
                    // The file keeps its stored FileName inside the temp folder, e.g. FileName
                    // clip.mp4 gives <folder>\clip.mp4.
                    var tmpPath = string.Format("{0}\\{1}", folder, mediaInfo.FileName);

                    var downform = new SingleMediaDownloadForm(tmpPath, mediaInfo.ID, false)
                    {
                        ShowActivated = true
                    };
                    downform.Show();
                }
            }
        }

        /// <summary>
        /// Builds the ribbon tab from two groups. The first holds the upload, delete and edit-info
        /// buttons, and the second holds the close button; both groups carry the same header text.
        /// </summary>
        private void CreateTab()
        {
            //1 - Media
            var mediaGroup = new RadRibbonGroup
            {
                Header = "Veiksmai"
            };

            var uploadBtn = new NsRadRibbonButton
            {
                Text = "Įkelti media",
                ToolTip =
                    "Funkcija, leidžianti susirasti media rinkmenas kompiuteryje ar prie jo prijungtoje laikmenoje ir sukelti į galeriją",
                LargeImage =
                    new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/ikelti_.png", UriKind.Relative)),
                HoverLargeImage =
                    new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/ikelti.png", UriKind.Relative)),
                Size = Telerik.Windows.Controls.RibbonView.ButtonSize.Large,
            };
            uploadBtn.Click += uploadBtn_Click;
            // The condition reduces to "role is not Author and the item is text media", so for a
            // non-text part upload stays enabled whatever the role; read-only mode below disables
            // it in every case.
            if (_priemonePart.CurrentOwnerRoleState != OwnerRolesEnum.Author &&
                (_priemonePart.IsTextMedia &&
                 _priemonePart.CurrentOwnerRoleState != OwnerRolesEnum.Author &&
                 _priemonePart.CurrentOwnerRoleState != OwnerRolesEnum.Author)) { uploadBtn.IsEnabled = false; }
            if (_isReadOnly) uploadBtn.IsEnabled = false;
            mediaGroup.Items.Add(uploadBtn);

            var delBtn = new NsRadRibbonButton
            {
                Text = "Ištrinti media",
                ToolTip = "Funkcija, skirta pasirintos media rinkmenos iš galerijos trynimui",
                LargeImage =
                    new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/istrinti_.png", UriKind.Relative)),
                HoverLargeImage =
                    new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/istrinti.png", UriKind.Relative)),
                Size = Telerik.Windows.Controls.RibbonView.ButtonSize.Large,
            };
            delBtn.Click += delBtn_Click;
            // Same rule as for upload: disabled for text media when the current role is not
            // Author, and always when read-only.
            if (_priemonePart.CurrentOwnerRoleState != OwnerRolesEnum.Author &&
                (_priemonePart.IsTextMedia &&
                 _priemonePart.CurrentOwnerRoleState != OwnerRolesEnum.Author &&
                 _priemonePart.CurrentOwnerRoleState != OwnerRolesEnum.Author)) { delBtn.IsEnabled = false; }
            if (_isReadOnly) delBtn.IsEnabled = false;
            mediaGroup.Items.Add(delBtn);

            var metaBtn = new NsRadRibbonButton
            {
                Text = "Redaguoti info",
                ToolTip =
                    "Funkcija, leidžianti keisti pasirinktos media rinkmenos meta duomenis: pavadinimą, aprašym, atvaizdavimo pav. ir kt.",
                LargeImage =
                    new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/redaguoti_.png", UriKind.Relative)),
                HoverLargeImage =
                    new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/redaguoti.png", UriKind.Relative)),
                SmallImage =
                    new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/redaguoti_.png", UriKind.Relative)),
                Size = Telerik.Windows.Controls.RibbonView.ButtonSize.Large,
            };
            metaBtn.Click += editMetaBtn_Click;

            // Editing metadata is gated only by read-only mode, not by the owner role.
            if (_isReadOnly) metaBtn.IsEnabled = false;
            mediaGroup.Items.Add(metaBtn);

            _tab.Items.Add(mediaGroup);

            //2 - Veiksmai
            var actionsGroup = new RadRibbonGroup
            {
                Header = "Veiksmai"
            };

            var closeBtn = new NsRadRibbonButton
            {
                Text = "Uždaryti dokumentą",
                ToolTip = "Funkcija, skirta uždaryti media galeriją",
                LargeImage =
                    new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/uzdaryti_.png", UriKind.Relative)),
                HoverLargeImage =
                    new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/uzdaryti.png", UriKind.Relative)),
                Size = Telerik.Windows.Controls.RibbonView.ButtonSize.Large,
            };
            closeBtn.Click += closeBtn_Click;

            actionsGroup.Items.Add(closeBtn);

            _tab.Items.Add(actionsGroup);
        }

        /// <summary>
        /// Acts only when exactly one item is selected. It reads that row, builds a MediaMeta and
        /// shows EditMediaMetaForm modally. If the form reports NeedToSave, it writes the edited
        /// fields back with a direct SQL UPDATE, clears the cached files and refreshes the
        /// displayed list.
        /// </summary>
        private void editMetaBtn_Click(object sender, RoutedEventArgs e)
        {
            var item = mediaViewPanel.SelectedItem();
            if (item != null && mediaViewPanel.SelectedItems().Count == 1)
            {
                var context = new SmartDbContext(false);

                var media = context.PartsMedias
                    .Where(pm => pm.ID == item.Id)
                    .Select(pm => new
                    {
                        pm.ID,
                        pm.MediaName,
                        pm.GUID,
                        pm.MediaDescription,
                        pm.MediaDocText,
                        pm.FileName,
                        pm.MediaType,
                        pm.Thumbnail,
                        pm.ShowInWebText
                    })
                    .FirstOrDefault();
                if (media != null)
                {
                    var meta = new MediaMeta
                    {
                        MediaId = media.ID,
                        Name = media.MediaName,
                        Description = media.MediaDescription,
                        DocText = media.MediaDocText,
                        FileName = media.FileName,
                        ThumbData = media.Thumbnail,
                        ShowInWebText = media.ShowInWebText
                    };
                    // Type codes "i", "a" and "v" map to a display name and MetaImageType; any
                    // other code becomes Other with no thumbnail substitution.
                    switch (media.MediaType)
                    {
                        case "i":
                            meta.MediaType = "Paveikslas";
                            meta.Type = MetaImageType.Image;
                            break;
                        case "a":
                            meta.MediaType = "Garsas";
                            meta.Type = MetaImageType.Audio;
                            // Audio rows without a stored thumbnail get the bundled audio icon,
                            // re-encoded as JPEG bytes, so the editing form has a picture to show;
                            // unless the form changes ThumbData, these bytes are what the UPDATE
                            // later writes into Thumbnail.
                            if (media.Thumbnail == null)
                            {
                                var bitmapImage =
                                    new BitmapImage(
                                        new Uri(
                                            "pack://application:,,,/BrireVia;component/Images/Theme/Media/audio_doc_icon.png",
                                            UriKind.Absolute));

                                var encoder = new JpegBitmapEncoder();

                                encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                                using (var ms = new MemoryStream())
                                {
                                    encoder.Save(ms);
                                    meta.ThumbData = ms.ToArray();
                                }
                            }
                            break;
                        case "v":
                            meta.MediaType = "Video";
                            meta.Type = MetaImageType.Video;
                            // Same fallback for video, using the bundled video icon.
                            if (media.Thumbnail == null)
                            {
                                var bitmapImage =
                                    new BitmapImage(
                                        new Uri(
                                            "pack://application:,,,/BrireVia;component/Images/Theme/Media/video_doc_icon.png",
                                            UriKind.Absolute));

                                var encoder = new JpegBitmapEncoder();
                                encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                                using (var ms = new MemoryStream())
                                {
                                    encoder.Save(ms);
                                    meta.ThumbData = ms.ToArray();
                                }
                            }
                            break;
                        default:
                            meta.MediaType = "Nežinomas";
                            meta.Type = MetaImageType.Other;
                            break;
                    }

                    // The size comes from MediaFilesSizes, matched by the same ID; with no row
                    // there, MediaFileSizeDescription is left unset.
                    var mediaSize = context.MediaFilesSizes.FirstOrDefault(t => t.ID == media.ID);

                    //convert the file size to  kilo bytes,megabytes,gigabytes
                    if (mediaSize != null)
                    {
                        var estart = "B";
                        // A null Size counts as 0 and prints as "0 B". Each step below divides by
                        // 1024 once the value reaches 1024, up to Gb, e.g. 1572864 bytes become
                        // 1536 Kb, then 1.5, giving "1.5 Mb" after rounding to two decimals.
                        var size = mediaSize.Size.HasValue ? mediaSize.Size.Value : 0;
                        decimal fileSizeInBytes = size;

                        if (fileSizeInBytes >= 1024)
                        {
                            fileSizeInBytes = fileSizeInBytes / 1024;
                            estart = "Kb";
                        }
                        if (fileSizeInBytes >= 1024)
                        {
                            fileSizeInBytes = fileSizeInBytes / 1024;
                            estart = "Mb";
                        }
                        if (fileSizeInBytes >= 1024)
                        {
                            fileSizeInBytes = fileSizeInBytes / 1024;
                            estart = "Gb";
                        }
                        meta.MediaFileSizeDescription = $"{Math.Round(fileSizeInBytes, 2)} {estart}";
                    }

                    var frm = new EditMediaMetaForm(meta);
                    frm.ShowDialog();
                    // NeedToSave is read after the modal dialog closes; when it is false nothing
                    // is written and neither the cache nor the list changes.
                    if (frm.NeedToSave)
                    {
                        // The UPDATE goes through a plain SqlConnection built from the
                        // "PublisherEntities" connection settings, not through SmartDbContext.
                        using (var connection = new SqlConnection(SqlHelper.GetConnectionBuilder(false, "PublisherEntities").ToString()))
                        {
                            try
                            {
                                connection.Open();

                                string sql = "UPDATE PartsMedia SET [MediaName] = @MediaName, " +
                                    "[MediaDescription] = @MediaDescription, " +
                                    "[MediaDocText] = @MediaDocText, " +
                                    "[ShowInWebText] = @ShowInWebText, " +
                                    "Thumbnail = @Thumbnail " +
                                    "WHERE ID = @ID";

                                var cmd = new SqlCommand
                                {
                                    Connection = connection,
                                    CommandType = CommandType.Text,
                                    CommandText = sql
                                };

                                cmd.Parameters.AddWithValue("@ID", meta.MediaId);
                                // Null text fields are stored as empty strings, while a null
                                // thumbnail is sent as DBNull so the column is cleared; the
                                // thumbnail parameter is typed VarBinary explicitly so that DBNull
                                // still carries a matching SQL type.
                                cmd.Parameters.AddWithValue("@MediaName", meta.Name ?? string.Empty);
                                cmd.Parameters.AddWithValue("@MediaDescription", meta.Description ?? string.Empty);
                                cmd.Parameters.AddWithValue("@MediaDocText", meta.DocText ?? string.Empty);
                                cmd.Parameters.Add("@Thumbnail", SqlDbType.VarBinary).Value = (object)meta.ThumbData ?? DBNull.Value;
                                cmd.Parameters.AddWithValue("@ShowInWebText", meta.ShowInWebText);

                                cmd.ExecuteNonQuery();

                                // This removes the locally cached copies, named by the GUID plus the
                                // original extension and by the GUID plus "_thmb.png" under
                                // LastMediaPath. The refresh below then has to fetch the media
                                // again instead of showing a stale file or thumbnail.
                                // File.Delete does not throw when the file is already gone.
                                DeleteMediaFile(item, media.FileName, media.GUID.ToString());

                                // Only the list matching the displayed kind is reloaded; each
                                // Update method also checks this itself.
                                if (_mediaTypeDisplayed == MediaTypeDisplayed.Images) UpdateImages();
                                if (_mediaTypeDisplayed == MediaTypeDisplayed.Audio) UpdateAudio();
                                if (_mediaTypeDisplayed == MediaTypeDisplayed.Video) UpdateVideo();
                            }
                            catch (Exception ex)
                            {
                                // Failures are only logged; the user sees no message and the list
                                // is not refreshed.
                                Log.WriteLog(LogLevel.Error, "WorkMediasControl.editMetaBtn_Click()",
                                    "Klaida keliant media i duomenu baze", ex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the locally cached media file and its thumbnail for one GUID; the item parameter
        /// is not read.
        /// </summary>
        private void DeleteMediaFile(MediaItem item, string fileName, string guid)
        {
            string mediaPathFile = $"{Global.LastMediaPath}\\{guid}{Path.GetExtension(fileName)}";

            if (!string.IsNullOrEmpty(mediaPathFile))
            {
                File.Delete(mediaPathFile);
                File.Delete($"{Global.LastMediaPath}\\{guid}_thmb.png");
            }
        }

        /// <summary>
        /// After a Yes confirmation, marks every selected item deleted in the database, then
        /// removes those items from the panel locally.
        /// </summary>
        private void delBtn_Click(object sender, RoutedEventArgs e)
        {
            var selItems = mediaViewPanel.SelectedItems();
            List<int> ids = new List<int>();
            if (selItems != null && selItems.Any())
            {
                var result = MessageBox.Show(
                    string.Format("Ar tikrai norite ištrinti {0} failus?", selItems.Count),
                    "Trynimo patvirtinimas",
                    MessageBoxButton.YesNo, MessageBoxImage.Question);
                // Only Yes continues; answering No or closing the dialog returns without changes.
                switch (result)
                {
                    case MessageBoxResult.No:
                    case MessageBoxResult.Cancel:
                    case MessageBoxResult.None:
                        return;
                    default:
                        break;
                }

                using (var connection = new SqlConnection(SqlHelper.GetConnectionBuilder(false, "PublisherEntities").ToString()))
                {
                    try
                    {
                        connection.Open();

                        // Each row is updated in its own ReadCommitted transaction and committed
                        // at once, and its id is recorded only after the commit. If one fails, the
                        // catch ends the loop. Rows already committed stay deleted, and only their
                        // ids reach UpdateAfterDelete.
                        foreach (var item in selItems)
                        {
                            // IsDeleted = 1 hides the row rather than removing it; the stored file
                            // is not touched here.
                            var sql = "UPDATE PartsMedia SET IsDeleted = 1 WHERE ID = @ID";
                            var command = new SqlCommand(sql, connection);
                            command.Parameters.AddWithValue("@ID", item.Id);

                            var transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);

                            command.Transaction = transaction;

                            command.ExecuteNonQuery();
                            transaction.Commit();
                            ids.Add(item.Id);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(LogLevel.Error, "WorkMediasControl.delBtn_Click()", "Klaida trinant media", ex);
                    }
                }

                // Runs even after an error, with whatever ids were committed, possibly none.
                UpdateAfterDelete(ids);
            }
        }

        /// <summary>
        /// Lets the user pick several files and classifies each by extension as image, audio or
        /// video. The resulting list, tagged with the part's id, goes to a non-modal
        /// MediaUploadForm, and on a successful close the affected lists are refreshed.
        /// </summary>
        private void uploadBtn_Click(object sender, RoutedEventArgs e)
        {
            _updateImagesList = false;
            _updateAudioList = false;
            _updateVideoList = false;
            var fileopen = new System.Windows.Forms.OpenFileDialog();
            fileopen.Filter = CreateFileSelectFilter();
            fileopen.Multiselect = true;
            if (fileopen.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var uploadList = new List<UploadFileData>();
                foreach (var path in fileopen.FileNames)
                {
                    var data = new UploadFileData();

                    var ext = Path.GetExtension(path);
                    if (ext != null)
                    {
                        string mtype;
                        // Matching is case-insensitive, e.g. "Photo.JPG" yields ".jpg" and type
                        // "i".
                        switch (ext.ToLower())
                        {
                            case ".png":
                            case ".bmp":
                            case ".jpg":
                            case ".jpeg":
                            case ".gif":
                                mtype = "i";
                                _updateImagesList = true;
                                break;
                            case ".mp3":
                                mtype = "a";
                                _updateAudioList = true;
                                break;
                            case ".mp4":
                            case ".avi":
                            case ".wmv":
                            case ".mov":
                                mtype = "v";
                                _updateVideoList = true;
                                break;
                            default:
                                // An extension outside these lists returns from the whole handler,
                                // so no upload form opens for any of the selected files, including
                                // ones already classified.
                                return;
                        }
                        data.MediaType = mtype;
                        data.PartId = _partId;
                        data.FileToUploadPath = path;
                        data.FileName = Path.GetFileName(path);
                        // Images are queued only if ImgHelper.ValidateImageSizeForGui accepts the
                        // path; audio and video are always queued. A rejected image has still set
                        // _updateImagesList.
                        if (mtype != "i" || (mtype == "i" && ImgHelper.ValidateImageSizeForGui(path, true)))
                            uploadList.Add(data);
                    }
                    else
                    {
                        Log.WriteLog(LogLevel.Error, "WorkMediasControl.uploadBtn_Click()",
                            "Could not determine file extension.", null);
                    }
                }
                // The form opens even when uploadList is empty, e.g. when every chosen image
                // failed validation.
                var form = new MediaUploadForm(uploadList) { ShowActivated = true };
                form.Show();
                // When the form closes, MediaUploadForm_Closed uses its Success flag to decide
                // whether to refresh.
                form.Closed += MediaUploadForm_Closed;
            }
        }

        /// <summary>
        /// Builds the dialog filter with the kind currently displayed first, so that kind is the
        /// dialog's default filter, as FilterIndex starts at 1. Undefined and any other value use
        /// the images, audio, video order. Each entry is "description|patterns", and entries are
        /// joined by "|".
        /// </summary>
        private string CreateFileSelectFilter()
        {
            switch (_mediaTypeDisplayed)
            {
                case MediaTypeDisplayed.Images:
                    var imgFilter = "Paveikslai (*.bmp, *.jpg, *.jpeg, *.png, *.gif)|*.bmp;*.jpg;*.jpeg;*.png;*.gif";
                    var audioFilter = "Audio rinkmena (*.mp3)|*.mp3";
                    var videoFilter = "Video rinkmena(*.mp4, *.avi, *.wmv, *.mov)|*.mp4;*.avi;*.wmv;*.mov";
                    return imgFilter + "|" + audioFilter + "|" + videoFilter;
                case MediaTypeDisplayed.Audio:
                    imgFilter = "Paveikslai (*.bmp, *.jpg, *.jpeg, *.png, *.gif)|*.bmp;*.jpg;*.jpeg;*.png;*.gif";
                    audioFilter = "Audio rinkmena (*.mp3)|*.mp3";
                    videoFilter = "Video rinkmena(*.mp4, *.avi, *.wmv, *.mov)|*.mp4;*.avi;*.wmv;*.mov";
                    return audioFilter + "|" + imgFilter + "|" + videoFilter;
                case MediaTypeDisplayed.Video:
                    imgFilter = "Paveikslai (*.bmp, *.jpg, *.jpeg, *.png, *.gif)|*.bmp;*.jpg;*.jpeg;*.png;*.gif";
                    audioFilter = "Audio rinkmena (*.mp3)|*.mp3";
                    videoFilter = "Video rinkmena(*.mp4, *.avi, *.wmv, *.mov)|*.mp4;*.avi;*.wmv;*.mov";
                    return videoFilter + "|" + imgFilter + "|" + audioFilter;
                case MediaTypeDisplayed.Undefined:
                    imgFilter = "Paveikslai (*.bmp, *.jpg, *.jpeg, *.png, *.gif)|*.bmp;*.jpg;*.jpeg;*.png;*.gif";
                    audioFilter = "Audio rinkmena (*.mp3)|*.mp3";
                    videoFilter = "Video rinkmena(*.mp4, *.avi, *.wmv, *.mov)|*.mp4;*.avi;*.wmv;*.mov";
                    return imgFilter + "|" + audioFilter + "|" + videoFilter;
                default:
                    imgFilter = "Paveikslai (*.bmp, *.jpg, *.jpeg, *.png, *.gif)|*.bmp;*.jpg;*.jpeg;*.png;*.gif";
                    audioFilter = "Audio rinkmena (*.mp3)|*.mp3";
                    videoFilter = "Video rinkmena(*.mp4, *.avi, *.wmv, *.mov)|*.mp4;*.avi;*.wmv;*.mov";
                    return imgFilter + "|" + audioFilter + "|" + videoFilter;
            }
        }


        private void MediaUploadForm_Closed(object sender, EventArgs e)
        {
            // The cast holds because this handler is attached only in uploadBtn_Click, to a
            // MediaUploadForm.
            if (((MediaUploadForm)sender).Success)
                UpdateMediaDataOnUploadSuccess();
        }

        /// <summary>
        /// Refreshes each list that received files in the last upload. Each Update method returns
        /// unless its kind is displayed, so at most the visible list is reloaded, e.g. uploading an
        /// mp3 and a png while audio is shown reloads audio only.
        /// </summary>
        public void UpdateMediaDataOnUploadSuccess()
        {
            if (_updateImagesList) UpdateImages();
            if (_updateAudioList) UpdateAudio();
            if (_updateVideoList) UpdateVideo();
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Removes this document from Global's list and closes the view, both keyed by
            // _controlId.
            Global.RemoveDocFromList(_controlId);
            Global.CloseViewControl(_controlId);
        }

        #region IViewControl

        public string ControlId
        {
            get { return _controlId; }
            set
            {
                // Setting the id also stores it in the tab's Tag, keeping the tab linked to this
                // control.
                _controlId = value;
                _tab.Tag = value;
            }
        }

        public RadRibbonTab TabControl
        {
            get
            {
                // The header is rebuilt from the part title on every read, so the read-only suffix
                // is added once per read and never accumulates; "[Naujas darbas]" is used when
                // there is no part.
                _tab.Header = _priemonePart != null ? _priemonePart.PartTitle : "[Naujas darbas]";
                if (_isReadOnly)
                    _tab.Header += "(tik skaitymas)";
                return _tab;
            }
        }

        /// <summary>
        /// Always false, and DoSave does nothing: every change made here is written to the database
        /// by the handlers at once, so the host never has pending edits to save.
        /// </summary>
        public bool NeedToSave
        {
            get { return false; }
        }

        public void DoSave()
        {
        }

        #endregion

        private void btnImages_Click(object sender, RoutedEventArgs e)
        {
            // The kind is set first because UpdateImages returns unless it already equals Images;
            // the audio and video handlers below follow the same order.
            _mediaTypeDisplayed = MediaTypeDisplayed.Images;
            UpdateImages();
        }

        private void btnAudio_Click(object sender, RoutedEventArgs e)
        {
            _mediaTypeDisplayed = MediaTypeDisplayed.Audio;
            UpdateAudio();
        }

        private void btnVideo_Click(object sender, RoutedEventArgs e)
        {
            _mediaTypeDisplayed = MediaTypeDisplayed.Video;
            UpdateVideo();
        }

        private void UpdateImages()
        {
            if (_mediaTypeDisplayed != MediaTypeDisplayed.Images) { return; }
            try
            {
                UpdateMediaInternal("i");
            }
            catch (Exception ex)
            {
                // Any failure during download or loading is logged, and the panel keeps what it
                // showed before.
                Log.WriteLog(LogLevel.Error, "WorkMediasControl.UpdateImages()", "Klaida naujinant images", ex);
            }
        }

        private void UpdateAudio()
        {
            if (_mediaTypeDisplayed != MediaTypeDisplayed.Audio) { return; }
            try
            {
                UpdateMediaInternal("a");
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "WorkMediasControl.UpdateImages()", "Klaida naujinant audio", ex);
            }
        }

        private void UpdateVideo()
        {
            if (_mediaTypeDisplayed != MediaTypeDisplayed.Video) { return; }
            try
            {
                UpdateMediaInternal("v");
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "WorkMediasControl.UpdateImages()", "Klaida naujinant video", ex);
            }
        }

        /// <summary>
        /// Downloads thumbnails of the part's media of one type code into Global.LastMediaPath
        /// through a modal MultipleMediaDownloadForm and takes its GeneratedData as the new list.
        /// It sets usage flags when the part qualifies, then loads the panel and updates the count.
        /// </summary>
        private void UpdateMediaInternal(string type)
        {
            // The cache folder is chosen on first use; later refreshes and DeleteMediaFile reuse
            // the same path.
            if (string.IsNullOrWhiteSpace(Global.LastMediaPath))
                Global.LastMediaPath = Global.GetSubTmpFolder();
            var naujoformaMulti = new MultipleMediaDownloadForm(_partId, type, Global.LastMediaPath, MediaDataDownloadTypeEnum.ThumbnailOnly);
            System.Threading.Thread.Sleep(500);
            naujoformaMulti.ShowDialog();

            List<ViewMediaData> data = naujoformaMulti.GeneratedData;

            // _data and data are the same list, so the usage flags set below are also seen in
            // _data.
            _data = data;
            using (var context = new SmartDbContext(false))
            {
                if (_priemonePart != null)
                {
                    var priemone = context.PriemoneParts.FirstOrDefault(p => p.ID == _partId);
                    // Usage marking applies only when the part's group has type_id 1; for other
                    // parts the flags stay as the download form produced them.
                    if (priemone != null && priemone.Priemone.PriemoneGroup.type_id == 1)
                    {
                        //2. Get last priemone part version
                        var lastVersion = context.DocFiles
                            .Where(p => p.PartID == _partId)
                            .OrderByDescending(p => p.ID)
                            .Select(p => p.Version).FirstOrDefault();

                        //3. Get all DocMedia of the part
                        var docMedias = context.DocMedias
                            .Where(p => p.PartId == _partId)
                            .OrderByDescending(p => p.Id)
                            .Select(p => new
                            {
                                PartMediaId = p.PartMediaId,
                                Version = p.Version
                            }).ToList();

                        //3a. Set used image flag for showed images and used image in older version flag
                        //Isnaudojamos medijos po paskutinio saugojimo
                        foreach (var item in data.Where(md => docMedias.Select(p => p.PartMediaId).Contains(md.Id)))
                        {
                            // An item counts as used when its id appears in any DocMedia row of
                            // the part.
                            item.IsUsed = true;
                            var usedMedias = docMedias;

                            // docMedias is sorted by descending Id, so this finds the item's
                            // newest DocMedia row. If its Version differs from the Version of the
                            // part's newest DocFile, the media was last used in an older version,
                            // e.g. DocFile version 5 against item row version 4 sets both IsUsed
                            // and IsUsedInOlderVersion.
                            if (usedMedias.FirstOrDefault(p => p.PartMediaId == item.Id).Version != lastVersion)
                            {
                                item.IsUsedInOlderVersion = true;
                            }
                        }

                        //3b. Set not used color for not used media
                        foreach (var item in data.Where(md => !docMedias.Select(p => p.PartMediaId).Contains(md.Id)))
                        {
                            // Items absent from every DocMedia row are explicitly marked unused.
                            item.IsUsed = false;
                        }
                    }
                }
            }

            //4.Update the view
            mediaViewPanel.LoadData(data);
            //5. Update data count info

            SetMediaCount(_data.Count);
        }

        /// <summary>
        /// Applies a delete locally: drops the committed ids from _data, reloads the panel, selects
        /// the first item and updates the count, with no new download. An empty id list leaves the
        /// data unchanged but still reloads and reselects.
        /// </summary>
        private void UpdateAfterDelete(List<int> ids)
        {
            var toDelete = _data.Where(t => ids.Contains(t.Id)).ToList();
            foreach (var d in toDelete)
            {
                _data.Remove(d);
            }
            mediaViewPanel.LoadData(_data);
            mediaViewPanel.SetSelectedItem(0);
            SetMediaCount(_data.Count);
        }

        private void SetMediaCount(int count)
        {
            mediaCountLbl.Content = string.Format(_mediaCountLabelTemplate, count);
        }
    }
}
