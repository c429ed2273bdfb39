/*
 * Lets the user edit one MediaMeta object: it is bound as the window's DataContext, and its
 * thumbnail bytes are decoded for preview. The constructor adjusts the controls by meta type:
 * Other hides the thumbnail and text fields, and Link disables thumbnail changes. Changing the
 * thumbnail scales a chosen image to 120 px high, passes it through ImgHelper.Draw and writes the
 * bytes straight into the same meta object. Save and Cancel only set NeedToSave and close, so the
 * caller reads NeedToSave afterwards. Opening the original looks up the media row and shows a
 * SingleMediaDownloadForm for it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using SOLVALIN.MediaWork;
using SYVORA;
using TelvoNex;
using System.IO;

namespace BrireVia.Forms
{
    /// <summary>
    /// Interaction logic for EditMediaMetaForm.xaml
    /// </summary>
    public partial class EditMediaMetaForm
    {
        /// <summary>
        /// This is the caller's own object, not a copy; changeThumbBtn_Click writes ThumbData into
        /// it whether or not NeedToSave ends up true.
        /// </summary>
        private readonly MediaMeta _metaInfo;
        /// <summary>
        /// Stays false unless Save is clicked, including when the window is closed from its title
        /// bar.
        /// </summary>
        private bool _needToSave;

        public EditMediaMetaForm(MediaMeta metaInfo)
        {
            InitializeComponent();

            _metaInfo = metaInfo;
            // Bindings in the window resolve against the meta object.
            DataContext = _metaInfo;

            thumbImg.Source = LoadImage(_metaInfo.ThumbData);

            if (metaInfo.Type == MetaImageType.Other)
            {
                changeThumbBtn.Visibility = Visibility.Hidden;
                docTextTextBoxLabel.Visibility = Visibility.Hidden;
                docTextTextBox.Visibility = Visibility.Hidden;
                showInWebTextLabel.Visibility = Visibility.Hidden;
                showInWebTextBox.Visibility = Visibility.Hidden;
            }

            // Link items still show the thumbnail button, but it cannot be clicked.
            if (_metaInfo.Type == MetaImageType.Link)
            {
                changeThumbBtn.IsEnabled = false;
            }
        }

        private BitmapImage LoadImage(byte[] imageData)
        {
            // Null or empty bytes give a null source, so the preview shows nothing instead of
            // throwing.
            if (imageData == null || imageData.Length == 0) return null;
            var image = new BitmapImage();
            using (var mem = new MemoryStream(imageData))
            {
                mem.Position = 0;
                image.BeginInit();
                image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                // OnLoad decodes the whole image during EndInit, which lets the stream be disposed
                // when the using block ends; without it, the image would later read a closed
                // stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = null;
                image.StreamSource = mem;
                image.EndInit();
            }
            // Freezing makes the bitmap immutable and usable from other threads.
            image.Freeze();
            return image;
        }

        public bool NeedToSave
        {
            get { return _needToSave; }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            _needToSave = false;
            Close();
        }

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            _needToSave = true;
            Close();
        }

        private void changeThumbBtn_Click(object sender, RoutedEventArgs e)
        {
            var ofd = new System.Windows.Forms.OpenFileDialog
                          {
                              Filter = "Paveikslai (*.bmp, *.jpg, *.jpeg, *.png)|*.bmp;*.jpg;*.jpeg;*.png",
                              Multiselect = false
                          };
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    var tmpPath = Path.GetTempPath();
                    var originalItemPath = ofd.FileName;
                    // The GUID makes the temp name unique, and the chosen file's extension is
                    // kept.
                    var tmpThbPath = string.Format("{0}\\tmb{1}{2}", tmpPath, Guid.NewGuid(), Path.GetExtension(originalItemPath));

                    var image = System.Drawing.Image.FromFile(originalItemPath);

                    // Width is scaled to keep proportions, e.g. 800x600 gives a ratio of 1.333 and
                    // a 160x120 thumbnail.
                    var ratio = (float) image.Width/(float) image.Height;
                    // GetThumbnailImage requires an abort callback; this one never aborts.
                    var myCallback = new System.Drawing.Image.GetThumbnailImageAbort(() => false);
                    var thumbnailImage = image.GetThumbnailImage((int) (120*ratio), 120, myCallback, IntPtr.Zero);
                    thumbnailImage.Save(tmpThbPath);

                    var data = File.ReadAllBytes(tmpThbPath);

                    // The bytes read back are wrapped in a MemoryStream, so the Bitmap no longer
                    // depends on the temp file, which can then be deleted.
                    var iHelper = new ImgHelper { ImageMain = new System.Drawing.Bitmap(new MemoryStream(data)) };
                    var b = iHelper.Draw(_metaInfo.MediaType);

                    var ms = new MemoryStream();
                    b.Save(ms, b.RawFormat);

                    // Only reached if every earlier step succeeded; otherwise ThumbData keeps its
                    // old value.
                    _metaInfo.ThumbData = ms.ToArray();

                    thumbImg.Source = LoadImage(_metaInfo.ThumbData);

                    image.Dispose();
                    thumbnailImage.Dispose();
                    File.Delete(tmpThbPath);
                }
                catch (Exception ex)
                {
                    // Failures are only logged and the user sees no message.
                    Log.WriteLog(LogLevel.Error, "EditMediaMetaForm.changeThumbBtn_Click()",
                                 "Klaida keiciant media thumbnail.", ex);
                }
            }
        }

        private void openOriginalMediaBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dbc = new SmartDbContext(false);

                // Only three columns are projected; there is either one matching row or null.
                var media =
                    dbc.PartsMedias.Where(m => m.ID == _metaInfo.MediaId).Select(
                        m => new
                            {
                                ID = m.ID,
                                FileName = m.FileName,
                                Type = m.MediaType
                            }).FirstOrDefault();

                if (media != null)
                {
                    // Images ("i") skip the one-transfer-at-a-time check, while other types are
                    // refused while the global flag is set.
                    if (media.Type != "i") // Paveikslus galima atsiusti lygiagreciai su kitais procesais
                    {
                        if (Global.IsMediaDownloadUploadWorking)
                        {
                            System.Windows.MessageBox.Show("Vienu metu galima užsakyti tik vieną siuntimo procesą.",
                                                           "Siuntimas negalimas.", MessageBoxButton.OK,
                                                           MessageBoxImage.Exclamation);
                            return;
                        }
                    }

                    var saveFilePath = Global.GetSubTmpFolder();
                    var path = string.Format("{0}\\{1}", saveFilePath, media.FileName);
                    // The download window is non-modal, so this window stays usable while it runs.
                    var singleMediaDlg = new SingleMediaDownloadForm(path, media.ID, false) { ShowActivated = true };
                    singleMediaDlg.Show();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "EditMediaMetaForm.openOriginalMediaBtn_Click()",
                             "Klaida atidarant media perziurai.", ex);
            }
        }
    }
}
