/*
 * Shows the presentation files attached to one work item as a thumbnail gallery and supplies the
 * ribbon tab that drives it. The constructor builds the tab, loads the gallery and hooks
 * double-click. Each load runs a modal download form that fetches thumbnails into a shared
 * temporary folder, and the returned list is cached in _data. Upload, delete and metadata edits
 * write to the PartsMedia table directly. Upload and edit then reload the whole gallery, while
 * delete only drops the item from the cached list. Closing unregisters the control from Global by
 * its ControlId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using BrireVia.Classes;
using BrireVia.Controls;
using BrireVia.CustomControls;
using BrireVia.Forms;
using BrireVia.MainViewControls;
using SOLVALIN.MediaWork;
using TelvoNex;
using TelvoNex.Helpers.Base;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.RibbonView;

namespace BrireVia.ViewControls
{
    /// <summary>
    /// Interaction logic for WorkPresentationControl.xaml
    /// </summary>
    public partial class WorkPresentationControl : NsUserControlBase, IViewControl
    {
        /// <summary>
        /// A single tab instance is created once, filled by CreateTab and handed out by TabControl,
        /// so header changes made there show on the same ribbon tab.
        /// </summary>
        private readonly RadRibbonTab _tab = new RadRibbonTab();
        private readonly MyWorksItem _priemonePart;
        private string _controlId;
        /// <summary>
        /// Set only in the constructor; when true, every editing button is disabled and the tab
        /// header is marked.
        /// </summary>
        private readonly bool _isReadOnly = false;

        /// <summary>
        /// Last list shown in the gallery. It is replaced on every full reload and trimmed in place
        /// after a delete, so the panel can be redrawn without downloading again.
        /// </summary>
        private List<ViewMediaData> _data = new List<ViewMediaData>();

        public WorkPresentationControl(MyWorksItem priemonePart, bool isReadOnly)
        {
            // InitializeComponent must run first because presentationViewPanel comes from the XAML
            // and is used by UpdatePresentations and the event hookup below.
            InitializeComponent();
            // The part is assigned before CreateTab, which reads its owner role to decide which
            // buttons are enabled.
            _priemonePart = priemonePart;
            _isReadOnly = isReadOnly;
            CreateTab();

            // Opens the modal thumbnail download form while the control is still being
            // constructed, so the gallery is filled before the control is shown.
            UpdatePresentations();

            presentationViewPanel.MediaItemDoubleClickedEvent += mediaViewPanel_MediaItemDoubleClickedEvent;

            
            TelvoNex.HelpProvider.Help.SetKeyword(this, "prezentacijos");
        }

        public string ControlId
        {
            get { return _controlId; }
            // The id is also copied into the tab's Tag, so the ribbon tab carries the same id the
            // control is closed with.
            set { _controlId = value;
            _tab.Tag = value;
            }
        }

        public RadRibbonTab TabControl
        {
            get
            {
                // The header is rebuilt from the title on every read, so the read-only suffix is
                // never appended twice; for example, a title "A" read three times in read-only
                // mode stays "A(tik skaitymas)".
                _tab.Header = _priemonePart != null ? _priemonePart.PartTitle : "[Naujas darbas]";
                if (_isReadOnly) _tab.Header += "(tik skaitymas)";
                return _tab;
            }
        }

        /// <summary>
        /// Always false, and DoSave does nothing, because each button handler writes its change to
        /// the database as soon as it completes.
        /// </summary>
        public bool NeedToSave
        {
            get
            {
                return false;
            }
        }

        public void DoSave()
        {
        }

        /// <summary>
        /// Builds two ribbon groups. The first holds upload, delete, edit and refresh; the second
        /// holds only close. Upload and delete are enabled only for a project-manager owner role on
        /// a writable control. Edit is disabled only when the control is read-only. Refresh and
        /// close are always enabled.
        /// </summary>
        private void CreateTab()
        {
            var grupe = new RadRibbonGroup();
            grupe.Header = "Veiksmai";
            
            var uploadBtn = new NsRadRibbonButton
                                {
                                    Text = "Įkelti prezentaciją",
                                    ToolTip = "Kompiuteryje ar prie jo prijungtoje laikmenoje esančių paruoštų prezentacijų pasirinkimas ir sukėlimas į programą",
                                    HoverLargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/ikelti.png", UriKind.Relative)),
                                    LargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/ikelti_.png", UriKind.Relative)),
                                    SmallImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/ikelti_.png", UriKind.Relative)),
                                    Size = ButtonSize.Large
                                };
            uploadBtn.Click += uploadBtn_Click;
            // Either check alone disables the button, so upload needs both the ProjectManager role
            // and a writable control.
            if (_priemonePart.CurrentOwnerRoleState != SOLVALIN.Workflow.OwnerRolesEnum.ProjectManager) uploadBtn.IsEnabled = false;
            if (_isReadOnly) uploadBtn.IsEnabled = false;
            grupe.Items.Add(uploadBtn);

            var deleteBtn = new NsRadRibbonButton
                                {
                                    Text = "Ištrinti prezentaciją",
                                    ToolTip = "Pažymėtos prezentacijos galerijoje pašalinimas",
                                    HoverLargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/istrinti.png", UriKind.Relative)),
                                    LargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/istrinti_.png", UriKind.Relative)),
                                    SmallImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/istrinti_.png", UriKind.Relative)),
                                    Size = ButtonSize.Large
                                };
            deleteBtn.Click += delBtn_Click;
            if (_priemonePart.CurrentOwnerRoleState != SOLVALIN.Workflow.OwnerRolesEnum.ProjectManager) deleteBtn.IsEnabled = false;
            if (_isReadOnly) deleteBtn.IsEnabled = false;
            grupe.Items.Add(deleteBtn);

            var editPropsBtn = new NsRadRibbonButton
                                   {
                                       Text = "Redaguoti info",
                                       ToolTip = "Funkcija, leidžianti keisti pasirinktos prezentacijos rinkmenos meta duomenis: pavadinimą, atvaizdavimo pav. ir kt.",
                                       HoverLargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/redaguoti.png", UriKind.Relative)),
                                       LargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/redaguoti_.png", UriKind.Relative)),
                                       SmallImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/redaguoti_.png", UriKind.Relative)),
                                       Size = ButtonSize.Large
                                   };
            editPropsBtn.Click += editMetaBtn_Click;
            if (_isReadOnly) editPropsBtn.IsEnabled = false;
            grupe.Items.Add(editPropsBtn);

            var refreshBtn = new NsRadRibbonButton
                                 {
                                     Text = "Atnaujinti",
                                     ToolTip = "Prezentacijų galerijos atnaujinimas",
                                     HoverLargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/MyWorks/darbai_atnaujinti.png", UriKind.Relative)),
                                     LargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/MyWorks/darbai_atnaujinti_.png", UriKind.Relative)),
                                     SmallImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/MyWorks/darbai_atnaujinti_.png", UriKind.Relative)),
                                     Size = ButtonSize.Large
                                 };
            refreshBtn.Click += refreshBtn_Click;
            grupe.Items.Add(refreshBtn);
            // Only the first group is added here; the close group is added after it, so it appears
            // second on the tab.
            _tab.Items.Add(grupe);

            var grupe2 = new RadRibbonGroup { Header = "Veiksmai" };

            var close = new NsRadRibbonButton
                            {
                                Text = "Uždaryti dokumentą",
                                ToolTip = "Prezentacijų galerijos uždarymas",
                                HoverLargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/uzdaryti.png", UriKind.Relative)),
                                LargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/uzdaryti_.png", UriKind.Relative)),
                                SmallImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/uzdaryti_.png", UriKind.Relative)),
                                Size = ButtonSize.Large
                            };
            close.Click += closeBtn_Click;
            grupe2.Items.Add(close);
            _tab.Items.Add(grupe2);
        }

        private void refreshBtn_Click(object sender, RoutedEventArgs e)
        {
            UpdatePresentations();
        }

        /// <summary>
        /// Each chosen .pptx file becomes one UploadFileData entry with media type "p", the same
        /// type code UpdatePresentations downloads. All entries go to one upload form.
        /// </summary>
        private void uploadBtn_Click(object sender, RoutedEventArgs e)
        {
            var openDlg = new System.Windows.Forms.OpenFileDialog { Filter = @"Prezentacijos (*.pptx)|*.pptx", Multiselect = true };
            if (openDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var data = new List<UploadFileData>();
                foreach (var file in openDlg.FileNames)
                {
                    var ufd = new UploadFileData
                                  {
                                      PartId = _priemonePart.Id,
                                      FileToUploadPath = file,
                                      MediaType = "p",
                                      FileName = Path.GetFileName(file)
                                  };
                    data.Add(ufd);
                }
                // The upload form is modeless, so this handler returns at once; the gallery is
                // refreshed later from the form's Closed event.
                var uploadForm = new MediaUploadForm(data) { ShowActivated = true };
                uploadForm.Show();
                uploadForm.Closed += MediaUploadForm_Closed;
            }

        }

        /// <summary>
        /// Reloads the gallery only when the upload form reports Success; a cancelled or failed
        /// upload leaves the current list as it is.
        /// </summary>
        private void MediaUploadForm_Closed(object sender, EventArgs e)
        {
            // ReSharper disable PossibleInvalidCastException
            if (((MediaUploadForm)sender).Success)
            // ReSharper restore PossibleInvalidCastException
            {
                UpdatePresentations();
            }
        }

        /// <summary>
        /// Marks the selected presentation as deleted by setting IsDeleted rather than removing the
        /// row. Nothing happens when no item is selected.
        /// </summary>
        private void delBtn_Click(object sender, RoutedEventArgs e)
        {
            var item = presentationViewPanel.SelectedItem();
            // Stays 0 unless the update commits, so UpdateAfterDelete receives the real id only
            // after a successful commit.
            int del = 0;
            if (item != null)
            {
                using (var con = new System.Data.SqlClient.SqlConnection(SqlHelper.GetConnectionBuilder(false, "PublisherEntities").ToString()))
                {
                    // The outer catch covers failures while opening the connection or starting the
                    // transaction; the inner one covers the update and commit. Both only log, and
                    // the panel is still redrawn afterwards.
                    try
                    {
                        con.Open();
                        // ReSharper disable LocalizableElement
                        var upSql = "UPDATE PartsMedia SET IsDeleted = 1 WHERE ID = @ID";
                        // ReSharper restore LocalizableElement

                        var cmdDel = new System.Data.SqlClient.SqlCommand(upSql, con);
                        cmdDel.Parameters.AddWithValue("@ID", item.Id);
                        var tran = con.BeginTransaction(IsolationLevel.ReadCommitted);
                        cmdDel.Transaction = tran;
                        try
                        {
                            cmdDel.ExecuteNonQuery();
                            tran.Commit();
                            del = item.Id;

                        }
                        // ReSharper disable CatchAllClause
                        catch (Exception ex)
                        // ReSharper restore CatchAllClause                            
                        {
                            // ReSharper disable LocalizableElement
                            Log.WriteLog(LogLevel.Error, "WorkPresentationControl.delBtn_Click()", "Klaida trinant media", ex);
                            // ReSharper restore LocalizableElement
                        }
                    }
                    // ReSharper disable CatchAllClause
                    catch (Exception ex)
                    // ReSharper restore CatchAllClause
                    {
                        // ReSharper disable LocalizableElement
                        Log.WriteLog(LogLevel.Error, "WorkPresentationControl.delBtn_Click()", "Klaida trinant media", ex);
                        // ReSharper restore LocalizableElement
                    }
                }
                // Updates the cached list instead of calling UpdatePresentations, so a delete does
                // not reopen the download form.
                UpdateAfterDelete(del);
            }
        }

        /// <summary>
        /// Loads the selected row, shows its metadata and file size in a modal editor, and writes
        /// back name, description, document text and thumbnail if the editor asks to save.
        /// </summary>
        private void editMetaBtn_Click(object sender, RoutedEventArgs e)
        {
            var item = presentationViewPanel.SelectedItem();
            if (item != null)
            {
                // A new context is created for each click and is used only for the two reads
                // below; the save goes through plain SQL.
                var dc = new SYVORA.SmartDbContext(false);

                var media = (from m in dc.PartsMedias
                             where m.ID == item.Id
                             select new { m.ID, m.MediaName, m.MediaDescription, m.MediaDocText, m.FileName, m.MediaType, m.Thumbnail, m.GUID }).FirstOrDefault();
                if (media != null)
                {

                    var m = new MediaMeta
                                {
                                    MediaId = media.ID,
                                    Name = media.MediaName,
                                    Description = media.MediaDescription,
                                    DocText = media.MediaDocText,
                                    FileName = media.FileName,
                                    ThumbData = media.Thumbnail,
                                    MediaType = "Prezentacija",
                                    Type = MetaImageType.Presentation
                                };
                    // The size row is looked up by the media ID. When there is no size row,
                    // MediaFileSizeDescription is not set.
                    var fileSize = (from f in dc.MediaFilesSizes where f.ID == media.ID select f).FirstOrDefault();
                    if (fileSize != null)
                    {
                        // Divides by 1024 up to three times, moving the suffix from B to Kb, Mb
                        // and Gb. For example, 5,242,880 bytes gives 5120 Kb and then 5 Mb, shown
                        // as "5 Mb". A null size is shown as "0 B".
                        string suffix = "B";
                        // ReSharper disable PossibleInvalidOperationException
                        decimal size = fileSize.Size.HasValue ? fileSize.Size.Value : 0;
                        // ReSharper restore PossibleInvalidOperationException
                        if (size >= 1024)
                        {
                            size = size / 1024;
                            suffix = "Kb";
                        }
                        if (size >= 1024)
                        {
                            size = size / 1024;
                            suffix = "Mb";
                        }
                        if (size >= 1024)
                        {
                            size = size / 1024;
                            suffix = "Gb";
                        }
                        // ReSharper disable LocalizableElement
                        m.MediaFileSizeDescription = $"{Math.Round(size, 2)} {suffix}";
                        // ReSharper restore LocalizableElement
                    }
                    var form = new EditMediaMetaForm(m);
                    // ShowDialog blocks, so NeedToSave is read only after the editor has closed.
                    form.ShowDialog();

                    if (form.NeedToSave)
                    {
                        using (var con = new System.Data.SqlClient.SqlConnection(SqlHelper.GetConnectionBuilder(false, "PublisherEntities").ToString()))
                        {
                            try
                            {
                                con.Open();
                                var cmd = new System.Data.SqlClient.SqlCommand
                                {
                                    Connection = con,
                                    CommandType = CommandType.Text,
                                    // ReSharper disable LocalizableElement
                                    CommandText = "UPDATE PartsMedia SET [MediaName] = @MediaName, [MediaDescription] = @MediaDescription, [MediaDocText] = @MediaDocText, Thumbnail = @Thumbnail WHERE ID = @ID"
                                    // ReSharper restore LocalizableElement
                                };
                                cmd.Parameters.AddWithValue("@ID", m.MediaId);
                                // Null text fields are written as empty strings, so these columns
                                // get "" rather than NULL from this update.
                                cmd.Parameters.AddWithValue("@MediaName", m.Name ?? string.Empty);
                                cmd.Parameters.AddWithValue("@MediaDescription", m.Description ?? string.Empty);
                                cmd.Parameters.AddWithValue("@MediaDocText", m.DocText ?? string.Empty);
                                // A missing thumbnail is stored as a database NULL, typed as
                                // binary so the column accepts it.
                                cmd.Parameters.Add("@Thumbnail", SqlDbType.VarBinary).Value = (object)m.ThumbData ?? DBNull.Value;
                                cmd.ExecuteNonQuery();
                                // Reloading here reopens the download form and rebuilds the whole
                                // gallery without the cached thumbnail, so the edited title and
                                // thumbnail appear.
                                File.Delete($"{Global.LastPresMediaPath}\\{media.GUID}_thmb.png");
                                UpdatePresentations();

                            }
                            // ReSharper disable once CatchAllClause
                            catch (Exception ex)
                            {
                                // ReSharper disable once LocalizableElement
                                Log.WriteLog(LogLevel.Error, "WorkPresentationControl.editMetaBtn_Click()",
                                             "Klaida keliant media i duomenu baze", ex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the first cached entry with the given id and redraws the panel from the
        /// remaining list. If no entry matches, FirstOrDefault gives null and Remove then takes out
        /// a null entry only if the list holds one.
        /// </summary>
        private void UpdateAfterDelete(int id)
        {
            var del = _data.FirstOrDefault(t => t.Id == id);

            _data.Remove(del);

            presentationViewPanel.LoadData(_data);
        }

        /// <summary>
        /// Unregisters the document first and then closes the view, both keyed by the id set
        /// through ControlId.
        /// </summary>
        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            // ReSharper disable once ArrangeThisQualifier
            Global.RemoveDocFromList(this.ControlId);
            // ReSharper disable once ArrangeThisQualifier
            Global.CloseViewControl(this.ControlId);
        }
  

        /// <summary>
        /// Fully reloads the gallery through a modal form that downloads thumbnails only. On an
        /// exception the error is logged, and both _data and the panel keep their previous
        /// contents.
        /// </summary>
        private void UpdatePresentations()
        {
            try
            {
                List<ViewMediaData> data = new List<ViewMediaData>();
                // The folder is created lazily and stored on Global, so later loads and the
                // thumbnail deletion in editMetaBtn_Click use the same path.
                if (String.IsNullOrWhiteSpace(Global.LastPresMediaPath)) Global.LastPresMediaPath = Global.GetSubTmpFolder();
                var mwf = new MultipleMediaDownloadForm(_priemonePart.Id, "p", Global.LastPresMediaPath, MediaDataDownloadTypeEnum.ThumbnailOnly);
                mwf.ShowDialog();
                data = mwf.GeneratedData;
                // The cache and the panel get the same list, so a later UpdateAfterDelete works on
                // exactly what is shown.
                _data = data;
                presentationViewPanel.LoadData(data);
            }
            catch (Exception ex)
            {
                // ReSharper disable once LocalizableElement
                Log.WriteLog(LogLevel.Error, "WorkPresentationControl.UpdatePresentations()", "Klaida naujinant prezentacijas", ex);
            }

        }

        /// <summary>
        /// Opens the double-clicked presentation by looking up its file name and passing a path in
        /// a fresh temporary subfolder to a modeless single-file download form. Nothing happens if
        /// the row is not found.
        /// </summary>
        private void mediaViewPanel_MediaItemDoubleClickedEvent(MediaItem item)
        {
           
            var dc = new SYVORA.SmartDbContext(false);

            var media = (from m in dc.PartsMedias
                         where m.ID == item.Id
                         select new { m.ID, m.FileName }).FirstOrDefault();
            if (media != null)
            {
                // Uses a new temporary subfolder each time rather than the shared thumbnail
                // folder, so full files are kept apart from the cached thumbnails.
                var tmpPath = Global.GetSubTmpFolder();
                // ReSharper disable LocalizableElement
                string tmpFile = string.Format("{0}\\{1}", tmpPath, media.FileName);
                // ReSharper restore LocalizableElement

                var msf = new SingleMediaDownloadForm(tmpFile, media.ID, true) {ShowActivated = true};
                msf.Show();
            }
        }
    }
}
