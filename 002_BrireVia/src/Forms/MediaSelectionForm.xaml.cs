/*
 * Lets the user pick a media item for a part and also upload new files into the selected group.
 * Insert turns the control's selection into a SelectedMediaStr and raises
 * MediaInsertSelectedEvent, and the subscriber then reads IsSelected and SelectedMedia from the
 * sender. Upload refuses to start while another transfer runs or no group is chosen. Chosen files
 * are mapped by extension to type codes "i", "a" or "v", and images are size-checked. The files
 * then go to a MediaUploadForm, whose successful close reloads the list.
 */
using System.Collections.Generic;
using System.Windows;
using BrireVia.Classes;
using TelvoNex;
using System.IO;

namespace BrireVia.Forms
{
    /// <summary>
    /// The form passes itself, so handlers read the result through its properties.
    /// </summary>
    public delegate void MediaInsertSelectedHandler(MediaSelectionForm sender);

    /// <summary>
    /// Interaction logic for MediaSelectionForm.xaml
    /// </summary>
    public partial class MediaSelectionForm
    {
        public event MediaInsertSelectedHandler MediaInsertSelectedEvent;
        private bool _isSelected = false;
        /// <summary>
        /// This is not cleared when a later insert finds nothing, so check IsSelected before using
        /// it.
        /// </summary>
        private SelectedMediaStr _selectedMedia;


        public MediaSelectionForm(int partId)
        {
            InitializeComponent();

            // The control loads its items for this part.
            mediaSelectionCtrl.LoadData(partId);
        }

        public bool IsSelected
        {
            get { return _isSelected; }
        }

        public SelectedMediaStr SelectedMedia
        {
            get { return _selectedMedia; }
        }

        private void insertBtn_Click(object sender, RoutedEventArgs e)
        {
            var medData = mediaSelectionCtrl.SelectedMedia();
            _isSelected = medData != null;
            if (medData != null)
            {
                _selectedMedia = new SelectedMediaStr {Id = medData.Id, Type = medData.Type, Name = medData.Title};
            }

            // The event fires even when nothing is selected; IsSelected is then false.
            if (MediaInsertSelectedEvent != null) MediaInsertSelectedEvent(this);
        }

        private void upload_Click(object sender, RoutedEventArgs e)
        {
            if (Global.IsMediaDownloadUploadWorking)
            {
                System.Windows.MessageBox.Show("Vienu metu galima užsakyti tik vieną siuntimo procesą.", "Siuntimas negalimas.", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Null means no group is selected in the control.
            var partId = mediaSelectionCtrl.SelectedPartId();

            if (partId == null)
            {
                System.Windows.MessageBox.Show("Grupė nėra pasirinkta.", "Klaida", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            var ofd = new System.Windows.Forms.OpenFileDialog
                          {
                              Filter =
                                  @"Paveikslai (*.bmp, *.jpg, *.jpeg, *.png, *.gif)|*.bmp;*.jpg;*.jpeg;*.png;*.gif|Audio rinkmena (*.mp3)|*.mp3|Video rinkmena(*.mp4, *.avi, *.wmv, *.mov)|*.mp4;*.avi;*.wmv;*.mov",
                              Multiselect = true
                          };
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var list = new List<UploadFileData>();
                // Each file becomes one UploadFileData carrying its type code, part id, full path
                // and bare file name.
                foreach (var file in ofd.FileNames)
                {
                    var ufd = new UploadFileData();

                    var mediaType = "";

                    var ext = Path.GetExtension(file);

                    // A file with no extension or an unrecognised one returns from the whole
                    // handler, so the files collected so far are dropped and no upload window
                    // opens.
                    if (string.IsNullOrEmpty(ext)) return;

                    switch (ext.ToLower())
                    {
                        case ".png":
                        case ".bmp":
                        case ".jpg":
                        case ".jpeg":
                        case ".gif":
                            mediaType = "i";
                            break;
                        case ".mp3":
                            mediaType = "a";
                            break;

                        case ".mp4":
                        case ".avi":
                        case ".wmv":
                        case ".mov":
                            mediaType = "v";
                            break;

                        default:
                            return;
                    }

                    ufd.MediaType = mediaType;
                    ufd.PartId = partId.Value;
                    ufd.FileToUploadPath = file;
                    ufd.FileName = Path.GetFileName(file);

                    // Images are added only if ValidateImageSizeForGui(file, true) passes; audio
                    // and video are always added.
                    if (mediaType != "i" || (mediaType == "i" && ImgHelper.ValidateImageSizeForGui(file, true))) list.Add(ufd);
                }

                // The window opens even if every image failed validation and the list is empty.
                var mediaUploadDlg = new MediaUploadForm(list) { ShowActivated = true };
                mediaUploadDlg.Show();
                // Subscribing after Show still works because Closed only fires once the window is
                // closed later.
                mediaUploadDlg.Closed += new System.EventHandler(MediaUploadForm_Closed);
            }
        }

        private void MediaUploadForm_Closed(object sender, System.EventArgs e)
        {
            // The list is reloaded only when the upload form reports Success.
            if (((MediaUploadForm) sender).Success) mediaSelectionCtrl.UpdateData();
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
