/*
 * A WPF user control that shows, as a gallery, the media files of type Other attached to one work
 * item, with its own ribbon tab for upload, delete, metadata edit, refresh and close. UpdateFiles
 * runs a modal download form that puts thumbnails in a temp folder, replaces the cached _data list
 * and loads it into the panel. Delete and edit write to the PartsMedia table at once. Delete then
 * trims _data locally, while edit and upload reload the whole gallery. Double-clicking an item
 * downloads the full file into a fresh temp subfolder through a non-modal form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using BrireVia.Classes;
using BrireVia.CustomControls;
using BrireVia.Forms;
using BrireVia.MainViewControls;
using SOLVALIN;
using SOLVALIN.MediaWork;
using SOLVALIN.Workflow;
using SYVORA;
using TelvoNex;
using TelvoNex.Helpers.Base;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.RibbonView;
using MediaFileDialog = System.Windows.Forms.OpenFileDialog;

namespace BrireVia.ViewControls
{
    /// <summary>
    /// Interaction logic for WorkMiscFiles.xaml
    /// </summary>
    public partial class WorkMiscFiles : NsUserControlBase, IViewControl
    {
        /// <summary>
        /// Set once in the constructor. It disables the upload, delete and edit buttons and adds a
        /// suffix to the tab header.
        /// </summary>
        private readonly bool _isReadOnly;
        private string _controlId;
        /// <summary>
        /// Created once and handed out by TabControl, so the ribbon groups added in CreateTab stay
        /// on the same tab object.
        /// </summary>
        private readonly RadRibbonTab _tab = new RadRibbonTab();
        private readonly MyWorksItem _priemonePart;

        /// <summary>
        /// The gallery list last shown in the panel. UpdateFiles replaces it whole, and
        /// UpdateAfterDelete removes one entry from it without going back to the database.
        /// </summary>
        private List<ViewMediaData> _data = new List<ViewMediaData>();

        public WorkMiscFiles(MyWorksItem priemonePart, bool isReadOnly)
        {
            // InitializeComponent must run first so that miscFilesViewPanel exists before
            // UpdateFiles loads data into it and before the double-click handler is attached.
            InitializeComponent();
            _priemonePart = priemonePart;
            _isReadOnly = isReadOnly;
            CreateTab();
            // The first load shows a modal download dialog while the control is still being
            // constructed.
            UpdateFiles();
            miscFilesViewPanel.MediaItemDoubleClickedEvent += miscFilesViewPanel_MediaItemDoubleClickedEvent;
        }

        public string ControlId
        {
            get { return _controlId; }
            // The id is mirrored into the tab's Tag so the tab can be matched back to this
            // control. closeBtn_Click uses the same id to remove and close the view.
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
                // The header is rebuilt on every get, so the read-only suffix is assigned fresh
                // each time instead of piling up across repeated reads.
                _tab.Header = _priemonePart != null ? _priemonePart.PartTitle : "[Naujas darbas]";
                if (_isReadOnly) _tab.Header += "(tik skaitymas)";
                return _tab;
            }
        }

        /// <summary>
        /// Delete and edit write straight to the database, so the host is never told that anything
        /// is pending here.
        /// </summary>
        public bool NeedToSave
        {
            get { return false; }
        }

        /// <summary>
        /// Nothing to do, since NeedToSave is always false.
        /// </summary>
        public void DoSave()
        {
        }

        private void CreateTab()
        {
            var filesGroup = new RadRibbonGroup
            {
                Header = "Veiksmai"
            };

            var uploadBtn = new NsRadRibbonButton
            {
                Text = "Įkelti failą",
                ToolTip = "Kompiuteryje ar prie jo prijungtoje laikmenoje esančių paruoštų failų pasirinkimas ir sukėlimas į programą",
                HoverLargeImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("/BrireVia;component/Images/Theme/Media/ikelti.png", UriKind.Relative)),
                LargeImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("/BrireVia;component/Images/Theme/Media/ikelti_.png", UriKind.Relative)),
                SmallImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("/BrireVia;component/Images/Theme/Media/ikelti_.png", UriKind.Relative)),
                Size = ButtonSize.Large
            };
            uploadBtn.Click += uploadBtn_Click;

            // Upload and delete need the current owner role to be Author and the control to be
            // writable. Either check alone turns the button off.
            if (_priemonePart.CurrentOwnerRoleState != OwnerRolesEnum.Author) uploadBtn.IsEnabled = false;
            if (_isReadOnly) uploadBtn.IsEnabled = false;

            filesGroup.Items.Add(uploadBtn);


            var delBtn = new NsRadRibbonButton
            {
                Text = "Ištrinti failą",
                ToolTip = "Pažymėtos failo galerijoje pašalinimas",
                HoverLargeImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("/BrireVia;component/Images/Theme/Media/istrinti.png", UriKind.Relative)),
                LargeImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("/BrireVia;component/Images/Theme/Media/istrinti_.png", UriKind.Relative)),
                SmallImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("/BrireVia;component/Images/Theme/Media/istrinti_.png", UriKind.Relative)),
                Size = ButtonSize.Large
            };
            delBtn.Click += delBtn_Click;
            if (_priemonePart.CurrentOwnerRoleState != OwnerRolesEnum.Author) delBtn.IsEnabled = false;
            if (_isReadOnly) delBtn.IsEnabled = false;

            filesGroup.Items.Add(delBtn);


            var editMetaBtn = new NsRadRibbonButton
            {
                Text = "Redaguoti info",
                ToolTip = "Funkcija, leidžianti keisti pasirinktos failo rinkmenos meta duomenis: pavadinimą, atvaizdavimo pav. ir kt.",
                HoverLargeImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("/BrireVia;component/Images/Theme/Media/redaguoti.png", UriKind.Relative)),
                LargeImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("/BrireVia;component/Images/Theme/Media/redaguoti_.png", UriKind.Relative)),
                SmallImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("/BrireVia;component/Images/Theme/Media/redaguoti_.png", UriKind.Relative)),
                Size = ButtonSize.Large
            };
            editMetaBtn.Click += editMetaBtn_Click;
            // Editing metadata only needs the control to be writable. The role is not checked
            // here, unlike upload and delete.
            if (_isReadOnly) editMetaBtn.IsEnabled = false;

            filesGroup.Items.Add(editMetaBtn);

            var refreshBtn = new NsRadRibbonButton
            {
                Text = "Atnaujinti",
                ToolTip = "Failų galerijos atnaujinimas",
                HoverLargeImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("/BrireVia;component/Images/Theme/MyWorks/darbai_atnaujinti.png", UriKind.Relative)),
                LargeImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("/BrireVia;component/Images/Theme/MyWorks/darbai_atnaujinti_.png", UriKind.Relative)),
                SmallImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("/BrireVia;component/Images/Theme/MyWorks/darbai_atnaujinti_.png", UriKind.Relative)),
                Size = ButtonSize.Large
            };
            // Refresh and close have no enable rules and stay usable in read-only mode.
            refreshBtn.Click += refreshBtn_Click;

            filesGroup.Items.Add(refreshBtn);
            _tab.Items.Add(filesGroup);


            // The close button is placed in a second group, so it sits apart from the file
            // actions.
            var uzdarytiGroup = new RadRibbonGroup
            {
                Header = "Veiksmai"
            };

            var closeBtn = new NsRadRibbonButton
            {
                Text = "Uždaryti dokumentą",
                ToolTip = "Failų galerijos uždarymas",
                HoverLargeImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("/BrireVia;component/Images/Theme/Media/uzdaryti.png", UriKind.Relative)),
                LargeImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("/BrireVia;component/Images/Theme/Media/uzdaryti_.png", UriKind.Relative)),
                SmallImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("/BrireVia;component/Images/Theme/Media/uzdaryti_.png", UriKind.Relative)),
                Size = ButtonSize.Large
            };
            closeBtn.Click += closeBtn_Click;

            uzdarytiGroup.Items.Add(closeBtn);
            _tab.Items.Add(uzdarytiGroup);
        }

        private void refreshBtn_Click(object sender, RoutedEventArgs e)
        {
            UpdateFiles();
        }

        private void uploadBtn_Click(object sender, RoutedEventArgs e)
        {
            var fileDialog = new MediaFileDialog
            {
                Filter = "",
                Multiselect = true
            };
            // Nothing happens if the dialog is cancelled.
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var files = new List<UploadFileData>();
                // Each chosen path becomes one upload entry tagged with this part's Id and the
                // Other media type, so the files land in this gallery. The file name shown is the
                // last path segment, for example report.pdf from C:\docs\report.pdf.
                foreach (var file in fileDialog.FileNames)
                {
                    var data = new UploadFileData
                    {
                        PartId = _priemonePart.Id,
                        FileToUploadPath = file,
                        MediaType = MediaTypeConverter.ToMetaImageTypeString(MetaImageType.Other),
                        FileName = Path.GetFileName(file)
                    };
                    files.Add(data);
                }
                // The upload form is not modal, so this handler returns at once. The gallery is
                // refreshed later by the Closed handler.
                MediaUploadForm muf = new MediaUploadForm(files) { ShowActivated = true };
                muf.Show();
                muf.Closed += MediaUploadForm_Closed;
            }
        }

        private void MediaUploadForm_Closed(object sender, EventArgs e)
        {
            // A reload happens only when the upload form reports Success. A cancelled or failed
            // upload leaves the current view untouched.
            if (((MediaUploadForm)sender).Success) UpdateFiles();
        }

        private void delBtn_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = miscFilesViewPanel.SelectedItem();
            // It stays 0 unless the update commits, so UpdateAfterDelete only drops a real item
            // after a successful delete.
            var deletedMedId = 0;

            if (selectedItem != null)
            {
                using (var conn = new SqlConnection(SqlHelper.GetConnectionBuilder(false, "PublisherEntities").ToString()))
                {
                    try
                    {
                        conn.Open();
                        // The row is kept and only flagged as deleted.
                        var cmdText = "UPDATE PartsMedia SET IsDeleted = 1 WHERE ID = @ID";
                        var cmd = new SqlCommand(cmdText, conn);
                        cmd.Parameters.AddWithValue("@ID", selectedItem.Id);
                        // The transaction is started after the command is built but before it
                        // runs. ExecuteNonQuery on a connection with an open transaction requires
                        // cmd.Transaction to be set to it.
                        var tr = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                        cmd.Transaction = tr;
                        try
                        {
                            cmd.ExecuteNonQuery();
                            tr.Commit();
                            deletedMedId = selectedItem.Id;
                        }
                        catch (Exception ex)
                        {
                            // Inner catch: the update or commit failed. deletedMedId stays 0.
                            Log.WriteLog(LogLevel.Error, "WorkMiscFiles.delBtn_Click()", "Klaida trinant media", ex);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Outer catch: opening the connection or starting the transaction failed.
                        Log.WriteLog(LogLevel.Error, "WorkMiscFiles.delBtn_Click()", "Klaida trinant media", ex);
                    }
                }
                // This runs even after a failure. With id 0, FirstOrDefault finds no matching
                // item, Remove(null) leaves the list as it is, and the panel is simply reloaded.
                UpdateAfterDelete(deletedMedId);
            }
        }

        private void editMetaBtn_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = miscFilesViewPanel.SelectedItem();
            if (selectedItem != null)
            {
                var dbc = new SmartDbContext(false);
                // Only the columns needed to fill the edit form are projected, so the query does
                // not load the whole entity.
                var media = dbc.PartsMedias.Where(pm => pm.ID == selectedItem.Id).Select(pm => new
                {
                    Id = pm.ID,
                    Name = pm.MediaName,
                    Description = pm.MediaDescription,
                    DocText = pm.MediaDocText,
                    FileName = pm.FileName,
                    MediaTypeCode = pm.MediaType,
                    ThumbData = pm.Thumbnail,
                    Guid = pm.GUID
                }).FirstOrDefault();

                if (media != null)
                {
                    var meta = new MediaMeta
                    {
                        MediaId = media.Id,
                        Name = media.Name,
                        Description = media.Description,
                        DocText = media.DocText,
                        FileName = media.FileName,
                        ThumbData = media.ThumbData,
                        MediaType = "Kita",
                        Type = MetaImageType.Other,
                    };

                    // File sizes come from a separate set keyed by the same media ID. If that set
                    // has no row, MediaFileSizeDescription is left unset.
                    var sizeInfo = dbc.MediaFilesSizes.FirstOrDefault(t => t.ID == media.Id);
                    if (sizeInfo != null)
                    {
                        var sizeUnit = "B";
                        // A null size counts as 0 and is shown as "0 B".
                        decimal sizeNum = (decimal)(sizeInfo.Size == null ? 0 : sizeInfo.Size);
                        // Each step divides by 1024 and moves up one unit, at most up to Gb. For
                        // example, 5,242,880 bytes become 5120 Kb and then 5 Mb, and 1536 bytes
                        // become 1.5 Kb.
                        if (sizeNum >= 1024)
                        {
                            sizeNum = (decimal)sizeNum / 1024;
                            sizeUnit = "Kb";
                        }
                        if (sizeNum >= 1024)
                        {
                            sizeNum = (decimal)sizeNum / 1024;
                            sizeUnit = "Mb";
                        }
                        if (sizeNum >= 1024)
                        {
                            sizeNum = (decimal)sizeNum / 1024;
                            sizeUnit = "Gb";
                        }

                        // Math.Round on a decimal with 2 places uses banker's rounding by default.
                        // The decimal separator follows the current culture.
                        meta.MediaFileSizeDescription = string.Format("{0} {1}", Math.Round(sizeNum, 2), sizeUnit);
                    }


                    var emf = new EditMediaMetaForm(meta);
                    emf.ShowDialog();
                    // NeedToSave is read after the modal dialog closes. When it is false, the
                    // database and the view are left unchanged.
                    if (emf.NeedToSave)
                    {
                        using (var conn = new SqlConnection(SqlHelper.GetConnectionBuilder(false, "PublisherEntities").ToString()))
                        {
                            try
                            {
                                conn.Open();

                                var cmd = new SqlCommand
                                {
                                    Connection = conn,
                                    CommandType = CommandType.Text,
                                    CommandText = "UPDATE PartsMedia SET [MediaName] = @MediaName, [MediaDescription] = @MediaDescription, [MediaDocText] = @MediaDocText, Thumbnail = @Thumbnail WHERE ID = @ID"
                                };

                                cmd.Parameters.AddWithValue("@ID", meta.MediaId);
                                // Null texts are stored as empty strings.
                                cmd.Parameters.AddWithValue("@MediaName", meta.Name ?? string.Empty);
                                cmd.Parameters.AddWithValue("@MediaDescription", meta.Description ?? string.Empty);
                                cmd.Parameters.AddWithValue("@MediaDocText", meta.DocText ?? string.Empty);
                                // A DBNull value carries no type, so the parameter is declared as
                                // VarBinary explicitly. That way a missing thumbnail is sent as a
                                // null binary value.
                                cmd.Parameters.Add("@Thumbnail", SqlDbType.VarBinary).Value = (object)meta.ThumbData ?? DBNull.Value;
                                cmd.ExecuteNonQuery();

                                // The gallery is reloaded only after the update succeeds, without
                                // the cached thumbnail, so the new one is fetched. A failure is
                                // logged and the view keeps its old data.
                                File.Delete($"{Global.LastPresMediaPath}\\{media.Guid}_thmb.png");
                                UpdateFiles();

                            }
                            catch (Exception ex)
                            {
                                // Any failure from opening the connection through the reload ends
                                // here. The metadata may already be updated even if the thumbnail
                                // delete or the reload failed.
                                Log.WriteLog(LogLevel.Error, "WorkMiscFiles.editMetaBtn_Click()", "Klaida keliant media i duomenu baze", ex);
                            }
                        }
                    }
                }
            }
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            // The document list entry and the open view are both keyed by the same control id.
            Global.RemoveDocFromList(_controlId);
            Global.CloseViewControl(_controlId);
        }

        private void UpdateAfterDelete(int id)
        {
            // Only the first item with a matching Id is removed. The panel is then reloaded from
            // the trimmed list, with no new download.
            var itemToRemove = _data.FirstOrDefault(t => t.Id == id);
            _data.Remove(itemToRemove);
            miscFilesViewPanel.LoadData(_data);
        }

        private void UpdateFiles()
        {
            try
            {
                // The thumbnail folder is chosen lazily and then shared through Global.
                // editMetaBtn_Click relies on the same path to find and delete cached thumbnails.
                if (string.IsNullOrWhiteSpace(Global.LastPresMediaPath)) Global.LastPresMediaPath = Global.GetSubTmpFolder();
                // Only thumbnails of this part's Other-type media are fetched, and the dialog is
                // modal. GeneratedData is read after it closes.
                var mdf = new MultipleMediaDownloadForm(_priemonePart.Id, MediaTypeConverter.ToMetaImageTypeString(MetaImageType.Other), Global.LastPresMediaPath, MediaDataDownloadTypeEnum.ThumbnailOnly);
                mdf.ShowDialog();
                var data = mdf.GeneratedData;
                // _data is only replaced when the dialog finishes without an exception. On failure
                // the previous list and view stay in place.
                _data = data;
                miscFilesViewPanel.LoadData(data);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "WorkMiscFiles.UpdateFiles()", "Klaida naujinant failus", ex);
            }
        }

        void miscFilesViewPanel_MediaItemDoubleClickedEvent(MediaItem item)
        {
            var dbc = new SmartDbContext(false);
            // Only the ID and file name are read, to build the local target path.
            var media = dbc.PartsMedias.Where(m => m.ID == item.Id).Select(t => new { t.ID, t.FileName }).FirstOrDefault();

            if (media != null)
            {
                // Each double-click gets a newly created temp subfolder, separate from the
                // thumbnail folder used by UpdateFiles.
                string tmpFolderPath = Global.GetSubTmpFolder();
                string tmpFile = string.Format("{0}\\{1}", tmpFolderPath, media.FileName);
                // The form is not modal, so several files can be downloaded while the gallery
                // stays usable. If no database row matches the item, nothing is shown.
                var smdf = new SingleMediaDownloadForm(tmpFile, media.ID, true) { ShowActivated = true };
                smdf.Show();

            }
        }
    }
}
