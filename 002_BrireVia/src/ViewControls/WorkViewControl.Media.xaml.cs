/*
 * Manages media in the rich text editor of the work view. Tags on image inlines hold either a
 * serialized RadDocumentMediaTagHelper DTO or a bare GUID string, and each handler turns that tag
 * into a PartsMedia GUID. The handlers insert tagged pictures from a media selection window, swap
 * a selected inline's picture for a chosen image and store it as that media's thumbnail, open a
 * media's original file or a download form, and edit media metadata. The _mediaSelectionWindowOpen
 * field allows only one selection window at a time, and its Closed handler clears the field. Reads
 * use SmartDbContext queries, while writes use parameterized SqlCommands on a connection from
 * SqlHelper.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using Galvetix.Base.Utils;
using Galvetix.Telerik.Extensions.DataObjects;
using BrireVia.Forms;
using SOLVALIN;
using MediaWork = SOLVALIN.MediaWork;
using SOLVALIN.xDocControl;
using SYVORA;
using TelvoNex;
using TelvoNex.Helpers;
using TelvoNex.Helpers.Base;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.Selection;

namespace BrireVia.ViewControls
{
    /// <summary>
    /// Interaction logic for WorkViewControl.xaml
    /// </summary>
    public partial class WorkViewControl : IViewControl
    {
        /// <summary>
        /// Handles a choice made in the selection form for the single inline selected in the
        /// editor. It resolves that inline's media record, takes the chosen media's thumbnail if
        /// its MediaType is "i", and redraws it with ImgHelper for the original media's type. It
        /// inserts the result with the old tag and saves the same bytes as the original media's
        /// thumbnail.
        /// </summary>
        private void linkImageToAVBtn_SelectEvent(MediaSelectionForm form)
        {
            var db = new SmartDbContext(false);

            var documentSelection = radRichTextBox.Document.Selection as DocumentSelection;
            Inline inline = documentSelection.GetSelectedSingleInline();

            if (form.IsSelected && inline != null)
            {
                // ToDto returns non-null for a serialized helper tag, so its Guid is used;
                // otherwise the raw tag text is treated as the GUID.
                var dto = RadDocumentMediaTagHelper.ToDto(inline.Tag);
                string selectedMediaGuidString = dto != null ? dto.Guid : inline.Tag;

                Guid param_SelectedMediaGuid;
                // A tag that does not parse as a GUID has no server record, so the user gets a
                // warning and nothing changes.
                if (!Guid.TryParse(selectedMediaGuidString, out param_SelectedMediaGuid))
                {
                    MessageBox.Show("Rinkmena nėra įkelta į serverį!", "Perspėjimas", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // Only ID and MediaType are projected; the ID is the row whose thumbnail is
                // replaced at the end, and the type drives the drawing.
                var selectedMediaInfo = (from pm in db.PartsMedias
                                         where pm.GUID == param_SelectedMediaGuid
                                         select new { Id = pm.ID, Type = pm.MediaType }).FirstOrDefault();

                if (selectedMediaInfo == null)
                {
                    MessageBox.Show("Rinkmena nėra įkelta į serverį!", "Perspėjimas", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                var selMedia = form.SelectedMedia;
                // The chosen media is looked up by the ID from the form, and its Thumbnail bytes
                // supply the picture, not its full file content.
                var selectedMediaReal = (from pm in db.PartsMedias
                                         where pm.ID == selMedia.Id
                                         select new { Id = pm.ID, Guid = pm.GUID, FileCon = pm.Thumbnail, type = pm.MediaType }).FirstOrDefault();

                if (selectedMediaReal != null && selectedMediaReal.type == "i")
                {
                    var imgHelper = new ImgHelper { ImageMain = new Bitmap(new MemoryStream(selectedMediaReal.FileCon)) };

                    // The type passed here comes from the inline's original media, not the chosen
                    // image.
                    var defPlayImage = imgHelper.Draw(selectedMediaInfo.Type) as Image;

                    var ms = new MemoryStream();
                    defPlayImage.Save(ms, defPlayImage.RawFormat);
                    // The stream is rewound after Save so the inline reads the picture from the start.
                    ms.Position = 0;

                    // Copying the old tag keeps the new picture linked to the same media record,
                    // so later handlers resolve the same GUID.
                    ImageInline imageInline = new ImageInline(ms) { Tag = inline.Tag };

                    radRichTextBox.InsertInline(imageInline);

                    // ToArray copies the whole buffer no matter what Position is, so the earlier
                    // rewind does not affect these bytes.
                    var byteArray = ms.ToArray();

                    // The bytes are written against the original media's ID, so the next insert of
                    // that media through insertImgBtn_SelectEvent picks up this picture as its
                    // thumbnail.
                    ReplaceMediaThumb(selectedMediaInfo.Id, byteArray);
                }
                else
                {
                    MessageBox.Show("Galite pasirinkti tik paveikslėlius!", "Klaida", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            else
            {
                MessageBox.Show("Reikia pasirinkti vieną paveiksliuką!", "Klaida", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Overwrites the Thumbnail column of the PartsMedia row with the given ID. Failures are
        /// only logged and never rethrown, so the caller cannot tell whether the row changed. An ID
        /// with no row updates nothing, without any error.
        /// </summary>
        private void ReplaceMediaThumb(int id, byte[] tbytes)
        {
            // The outer catch covers building the connection string and creating or disposing the
            // connection; the inner one covers opening and executing.
            try
            {
                using (var conn = new SqlConnection(SqlHelper.GetConnectionBuilder(false, "PublisherEntities").ToString()))
                {
                    try
                    {
                        conn.Open();

                        var sqlCom = new SqlCommand
                        {
                            Connection = conn,
                            CommandType = CommandType.Text,
                            CommandText =
                                @"UPDATE PartsMedia SET Thumbnail = @Thumbnail WHERE ID = @ID"
                        };

                        sqlCom.Parameters.AddWithValue("@ID", id);
                        sqlCom.Parameters.AddWithValue("@Thumbnail", tbytes);

                        sqlCom.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(LogLevel.Error, "WorkViewControl.ReplaceMediaThumb()", $"{ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "WorkViewControl.ReplaceMediaThumb()", $"{ex.Message}");
            }
        }

        /// <summary>
        /// Opens the original file of the selected image or floating image. It first looks in the
        /// document's media folder for a file matching the GUID and opens it through the shell.
        /// Otherwise it looks up the record and opens a download form aimed at the local path the
        /// file should have.
        /// </summary>
        private void showOriginBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var documentSelection = radRichTextBox.Document.Selection as DocumentSelection;
                Inline inline = documentSelection.GetSelectedSingleInline();

                if (inline != null)
                {
                    // For inlines other than images, guid stays empty and the method returns at
                    // the empty check below unless ToDto yields a DTO.
                    var guid = "";
                    if (inline is ImageInline)
                    {
                        guid = inline.Tag;
                    }
                    else if (inline is FloatingImageBlock)
                    {
                        // A floating image wraps an ImageInline, and the tag sits on that inner
                        // inline.
                        guid = (inline as FloatingImageBlock).ImageInline.Tag;
                    }

                    var dto = RadDocumentMediaTagHelper.ToDto(guid);
                    // If the tag is not a DTO, this falls back to the value read above.
                    string selectedMediaGuidString = dto != null ? dto.Guid : guid;

                    if (selectedMediaGuidString.IsNullOrEmpty()) return;

                    var fileInDir = FileHelpers.FileInDirWithoutExt(_document.MediaPath, selectedMediaGuidString);

                    if (!fileInDir.IsNullOrEmpty())
                    {
                        // Process.Start on a file path opens it with the application the system
                        // associates with its extension.
                        Process.Start(fileInDir);
                    }
                    else
                    {
                        // Parse throws FormatException on non-GUID text; the outer catch only logs
                        // it, so the user sees no message.
                        var param_SelectedMediaGuid = Guid.Parse(selectedMediaGuidString);

                        var db = new SmartDbContext(false);

                        var selectedMediaInfo = (from pm in db.PartsMedias
                                                 where pm.GUID == param_SelectedMediaGuid
                                                 select new
                                                 {
                                                     pm.ID,
                                                     Type = pm.MediaType,
                                                     pm.FileName,
                                                     Guid = pm.GUID
                                                 }).FirstOrDefault();

                        if (selectedMediaInfo != null)
                        {
                            // The local path is the media folder, a backslash, the GUID, and the
                            // extension of the stored file name; for example, a FileName of
                            // "photo.jpg" gives MediaPath\<guid>.jpg.
                            var imgLocation = $@"{_document.MediaPath}\{selectedMediaInfo.Guid}{Path.GetExtension(selectedMediaInfo.FileName)}";

                            var mp = new SingleMediaDownloadForm(imgLocation, selectedMediaInfo.ID, false) { ShowActivated = true };
                            mp.Show();
                        }
                        else
                        {
                            MessageBox.Show("Rinkmena nėra įkelta į serverį!", "Perspėjimas", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Reikia pasirinkti norimą peržiūrėti media", "Perspėjimas", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "WorkViewControl.showOriginBtn_Click()", $"{ex.Message}");
            }
        }

        /// <summary>
        /// Focuses the open selection window instead of creating a second one. New windows are tied
        /// to insertImgBtn_SelectEvent, so a choice there inserts a picture at the caret.
        /// </summary>
        private void insertImgBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_mediaSelectionWindowOpen != null)
            {
                _mediaSelectionWindowOpen.Focus();

                return;
            }

            var msf = new MediaSelectionForm(_document.PartId);
            msf.Show();
            // The Closed handler clears the field, which lets the next click open a new window.
            msf.Closed += mediaSelectionWindowOpen_Closed;

            _mediaSelectionWindowOpen = msf;

            msf.MediaInsertSelectedEvent += insertImgBtn_SelectEvent;
        }

        private void mediaSelectionWindowOpen_Closed(object sender, EventArgs e)
        {
            _mediaSelectionWindowOpen = null;
        }

        /// <summary>
        /// Closing the window raises Closed, which resets _mediaSelectionWindowOpen through
        /// mediaSelectionWindowOpen_Closed.
        /// </summary>
        private void CloseMediaSelectionWindow()
        {
            if (_mediaSelectionWindowOpen != null)
            {
                _mediaSelectionWindowOpen.Close();
            }
        }

        /// <summary>
        /// Builds and inserts a picture for the media chosen in the selection window. The stored
        /// thumbnail is used when present. Without one, Image uses the full file content and Audio
        /// or Video use a bundled icon encoded as JPEG. The inline is tagged with the media's GUID
        /// and type.
        /// </summary>
        private void insertImgBtn_SelectEvent(MediaSelectionForm form)
        {
            var db = new SmartDbContext(false);

            if (form.IsSelected)
            {
                // Starting with an empty array means a media type outside the switch, with no
                // thumbnail, reaches the ImageInline with no picture data.
                var ba = new byte[0];
                string guid = null;

                var selMedia = form.SelectedMedia;

                var selectedMediaExtract = (from i in db.PartsMedias
                                            where i.ID == selMedia.Id
                                            select new { TImg = i.Thumbnail, Name = i.FileName, GUID = i.GUID }).FirstOrDefault();

                if (selectedMediaExtract != null)
                {
                    if (selectedMediaExtract.TImg != null)
                    {
                        ba = selectedMediaExtract.TImg;
                        guid = selectedMediaExtract.GUID.ToString();
                    }
                    else
                    {
                        guid = selectedMediaExtract.GUID.ToString();
                        // Nulling the projection signals the switch below to load a fallback
                        // picture; the GUID has already been kept.
                        selectedMediaExtract = null;
                    }
                }

                // The branch follows the type reported by the selection form, not the MediaType
                // column.
                switch (selMedia.Type)
                {
                    case MediaWork.ViewMediaDataType.Image:
                        if (selectedMediaExtract == null)
                        {
                            // The full FileContent is loaded only when there is no thumbnail, so
                            // the larger column is read only when needed.
                            var limg = (from i in db.PartsMedias
                                        where i.ID == selMedia.Id
                                        select new
                                        { Img = i.FileContent, Name = i.FileName, GUID = i.GUID })
                                            .FirstOrDefault();

                            ba = limg.Img;
                            guid = limg.GUID.ToString();
                        }

                        break;
                    case MediaWork.ViewMediaDataType.Audio:
                        if (selectedMediaExtract == null)
                        {
                            // The pack URI loads an icon built into the application assembly, not
                            // a file on disk.
                            var playImage =
                                new BitmapImage(new Uri("pack://application:,,,/BrireVia;component/Images/Theme/Media/audio_doc_icon.png",
                                        UriKind.Absolute));

                            // Convert the image to byte array.
                            var jpegEncoder = new JpegBitmapEncoder();
                            // The icon is re-encoded as a single JPEG frame so that its bytes can
                            // go into an ImageInline stream like the thumbnails.
                            jpegEncoder.Frames.Add(BitmapFrame.Create(playImage));

                            using (var ms = new MemoryStream())
                            {
                                jpegEncoder.Save(ms);
                                ba = ms.ToArray();
                            }
                        }

                        break;
                    case MediaWork.ViewMediaDataType.Video:
                        if (selectedMediaExtract == null)
                        {
                            var playImage =
                                new BitmapImage(new Uri("pack://application:,,,/BrireVia;component/Images/Theme/Media/video_doc_icon.png",
                                        UriKind.Absolute));

                            // Convert the image to byte array.
                            var jpegEncoder = new JpegBitmapEncoder();
                            jpegEncoder.Frames.Add(BitmapFrame.Create(playImage));

                            using (var ms = new MemoryStream())
                            {
                                jpegEncoder.Save(ms);
                                ba = ms.ToArray();
                            }
                        }
                        break;
                }

                // The helper's ToString output is the tag that the other handlers later parse back
                // with ToDto.
                var helper = new RadDocumentMediaTagHelper(guid, selMedia.Type.ToMetaImageTypeString(), true);

                ImageInline im = new ImageInline(new MemoryStream(ba)) { Tag = helper.ToString() };

                InsertImageIntoCurrentPosition(im);
            }
        }

        /// <summary>
        /// All insertions from this file go through here or call InsertInline directly, and both
        /// use the editor's current position.
        /// </summary>
        private void InsertImageIntoCurrentPosition(ImageInline image)
        {
            radRichTextBox.InsertInline(image);
        }

        /// <summary>
        /// Edits metadata of the selected image's media record in a modal form and saves it to
        /// PartsMedia. For audio and video, it also inserts a new picture built from the saved
        /// thumbnail, using a freshly built tag.
        /// </summary>
        private void editMediaMetaBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var documentSelection = radRichTextBox.Document.Selection as DocumentSelection;
                var inline = documentSelection.GetSelectedSingleInline();

                if (inline == null || !(inline is ImageInline) && !(inline is FloatingImageBlock))
                {
                    MessageBox.Show("Reikia pasirinkti norimą redaguoti media", "Perspėjimas", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                var mediaTag = inline is FloatingImageBlock ? (inline as FloatingImageBlock).ImageInline.Tag : inline.Tag;
                var dto = RadDocumentMediaTagHelper.ToDto(mediaTag);
                var guid = dto != null ? dto.Guid : mediaTag;

                // An empty GUID or one of length 10 is treated as a media not on the server, so
                // the method stops before Guid.Parse.
                if (guid.IsNullOrEmpty() || guid.Length == 10)
                {
                    MessageBox.Show("Rinkmena nėra įkelta į serverį!", "Perspėjimas", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                var mediaGuidResult = Guid.Parse(guid);

                // A null result means no record was found for the GUID, which gets the same
                // warning as an unsaved file.
                var metaInfo = GetMediaMetaInfo(mediaGuidResult);

                if (metaInfo == null)
                {
                    MessageBox.Show("Rinkmena nėra įkelta į serverį!", "Perspėjimas", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                var mmf = new EditMediaMetaForm(metaInfo);
                // ShowDialog blocks until the form closes; the values saved below are read from
                // metaInfo afterwards.
                mmf.ShowDialog();

                if (mmf.NeedToSave)
                {
                    using (var conn = new SqlConnection(SqlHelper.GetConnectionBuilder(false, "PublisherEntities").ToString()))
                    {
                        try
                        {
                            conn.Open();

                            var sqlCom = new SqlCommand
                            {
                                Connection = conn,
                                CommandType = CommandType.Text,
                                CommandText =
                                    @"UPDATE PartsMedia SET [MediaName] = @MediaName, [MediaDescription] = @MediaDescription, [MediaDocText] = @MediaDocText, [ShowInWebText] = @ShowInWebText, Thumbnail = @Thumbnail WHERE ID = @ID"
                            };

                            sqlCom.Parameters.AddWithValue("@ID", metaInfo.MediaId);
                            // Null text fields are saved as empty strings instead of database
                            // nulls.
                            sqlCom.Parameters.AddWithValue("@MediaName", metaInfo.Name ?? string.Empty);
                            sqlCom.Parameters.AddWithValue("@MediaDescription", metaInfo.Description ?? string.Empty);
                            sqlCom.Parameters.AddWithValue("@MediaDocText", metaInfo.DocText ?? string.Empty);
                            // The type is set to VarBinary explicitly because AddWithValue cannot
                            // infer a SQL type from DBNull.Value, which is used when there is no
                            // thumbnail.
                            sqlCom.Parameters.Add("@Thumbnail", SqlDbType.VarBinary).Value = (object)metaInfo.ThumbData ?? DBNull.Value;
                            sqlCom.Parameters.AddWithValue("@ShowInWebText", metaInfo.ShowInWebText);

                            sqlCom.ExecuteNonQuery();

                            // Only audio and video get a new picture, built from the saved
                            // thumbnail and a fresh tag, and it goes where the selection is.
                            if (metaInfo.Type == MediaWork.MetaImageType.Audio || metaInfo.Type == MediaWork.MetaImageType.Video)
                            {
                                var helper = new RadDocumentMediaTagHelper(guid, metaInfo.Type.ToMetaImageTypeString(), true);
                                ImageInline im = new ImageInline(new MemoryStream(metaInfo.ThumbData)) { Tag = helper.ToString() };

                                InsertImageIntoCurrentPosition(im);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Database errors here are logged and shown to the user. The outer
                            // catch handles errors from the selection and parsing steps and only
                            // logs them.
                            Log.WriteLog(LogLevel.Error, "WorkViewControl.editMediaMetaBtn_Click()", "Klaida keliant media i duomenu baze", ex);
                            MessageBox.Show("Klaida keliant media i duomenu baze", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "WorkViewControl.editMediaMetaBtn_Click()", $"{ex.Message}");
            }
        }
    }
}
