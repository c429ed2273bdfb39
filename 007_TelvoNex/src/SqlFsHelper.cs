/*
 * Moves file contents between local disk and the binary columns of the DocFiles and PartsMedia
 * tables in SQL Server, streaming them so that large files are not held in memory whole. Uploads
 * run in two steps: Entity Framework inserts a row with empty content to get its ID, and then a
 * raw UPDATE streams the file into that row through a CustomSqlFileStream parameter. If the upload
 * fails or is cancelled, the row is removed again. Downloads select the DATALENGTH together with
 * the column and copy the reader's stream to a file. Every operation on one instance shares a
 * single cancellation source, and the stream objects raise the progress and success events.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using SYVORA;
using Galvetix.Base.Utils;
using TelvoNex.Sql;

namespace TelvoNex
{
    /// <summary>
    /// Anything subscribed to the two events is attached to each CustomSqlFileStream the class
    /// creates, so subscribers hear progress and success from those streams. This class itself only
    /// ever reports failure, through ReportComplete(false).
    /// </summary>
    public class SqlFsHelper
    {
        // Thumbnails
        private const string _pptTmhbUri = @"pack://application:,,,/BrireVia;component/Images/Theme/Media/ppt_thumbnail.png";
        private const string _pdfTmhbUri = @"pack://application:,,,/BrireVia;component/Images/Theme/Media/pdf_thumbnail.png";
        private const string _txtTmhbUri = @"pack://application:,,,/BrireVia;component/Images/Theme/Media/txt_thumbnail.png";
        private const string _docTmhbUri = @"pack://application:,,,/BrireVia;component/Images/Theme/Media/doc_thumbnail.png";
        private const string _xlsTmhbUri = @"pack://application:,,,/BrireVia;component/Images/Theme/Media/xls_thumbnail.png";
        private const string _fileTmhbUri = @"pack://application:,,,/BrireVia;component/Images/Theme/Media/file_thumbnail.png";
        private const string _vidTmhbUri = @"pack://application:,,,/BrireVia;component/Images/Theme/Media/video_doc_icon.png";
        private const string _audTmhbUri = @"pack://application:,,,/BrireVia;component/Images/Theme/Media/audio_doc_icon.png";

        /// <summary>
        /// Created once in the constructor and never replaced, so after Cancel every later transfer
        /// on this instance begins with a token that is already cancelled.
        /// </summary>
        private readonly CancellationTokenSource _cancelToken;
        public event CompleteSuccessHandler CompleteSuccessEvent;
        public event ProgressHandler ProgressEvent;
        /// <summary>
        /// Each method calls ToString on this builder and opens its own SqlConnection, so no
        /// connection is shared between calls or held between them.
        /// </summary>
        private readonly SqlConnectionStringBuilder _connStringBuilder;

        public SqlFsHelper()
        {
            _connStringBuilder = SqlHelper.GetConnectionBuilder(false, "PublisherEntities");
            _cancelToken = new CancellationTokenSource();
        }

        /// <summary>
        /// Raises CompleteSuccessEvent
        /// </summary>
        private void ReportComplete(bool success)
        {
            // Every call in this class passes false, so a successful transfer is announced only by
            // the CompleteSuccessEvent of a CustomSqlFileStream.
            if (CompleteSuccessEvent != null) CompleteSuccessEvent(success);
        }

        /// <summary>
        /// Raises ProgressEvent
        /// </summary>
        private void ReportProgress(int progress, string fileName)
        {
            if (ProgressEvent != null)
            {
                // Clamps the percentage into 0..100 before raising the event, so -5 is reported as
                // 0 and 130 as 100.
                if (progress < 0) ProgressEvent(0, fileName);
                else if (progress > 100) ProgressEvent(100, fileName);
                else ProgressEvent(progress, fileName);
            }
        }

        /// <summary>
        /// Pradeda asinchronini dokumento iraso issaugojima
        /// </summary>
        public async Task ReadDocFile(string filePath, int id)
        {
            // Exceptions are logged and turned into a failure event, not rethrown, so callers
            // learn the outcome only through the events.
            try
            {
                var fileName = string.Empty;
                // The old file is deleted before anything is read, so a failed download does not
                // leave a stale copy at filePath.
                if (File.Exists(filePath)) File.Delete(filePath);
                using (var connection = new SqlConnection(_connStringBuilder.ToString()))
                {
                    await connection.OpenAsync();
                    using (var command = new SqlCommand("SELECT DATALENGTH([FileContent]), [FileContent] FROM [DocFiles] WHERE ID = @id", connection))
                    {
                        // One hour, given in seconds, so that large blobs have time to stream
                        // before the command times out.
                        command.CommandTimeout = 3600;
                        command.Parameters.AddWithValue("@id", id);
                        // ReadSqlFile catches its own errors, so this method's catch mostly sees
                        // failures that happen while the connection opens.
                        await ReadSqlFile(command, fileName, filePath);
                    }
                }
            }
            catch (Exception e)
            {
                ReportComplete(false);
                Log.WriteLog(LogLevel.Error, "SqlFsHelper.ReadDocFile()", "Klaida skaitant faila.", e);
            }
        }

        /// <summary>
        /// Pradeda irasyti faila i db
        /// </summary>        
        /// <param name="partId">PartId, nurodo iraso Id</param>
        public async Task WriteDocFile(string filePath, int partId, int version, bool trackChanges)
        {
            // The row is inserted with placeholder empty arrays so that SaveChanges assigns
            // docFile.ID; the UPDATE below then replaces FileContent with the streamed file.
            SmartDbContext db = new SmartDbContext(false);
            DocFile tmpDocFile = new DocFile
            {
                GUID = Guid.NewGuid(),
                PartID = partId,
                Version = version,
                Date = DateTime.Now,
                UserId = SystemInfo.NsUserInfo.Id,
                FileContent = new byte[] { },
                TmpData = new byte[] { },
                TrackChanges = trackChanges
            };
            DocFile docFile = tmpDocFile;
            try
            {
                var fileName = "";
                db.DocFiles.Add(docFile);
                // Saving here fills in docFile.ID from the database, and the UPDATE below uses it
                // to find the row.
                db.SaveChanges();
                using (var connection = new SqlConnection(_connStringBuilder.ToString()))
                {
                    try
                    {
                        await connection.OpenAsync();
                        using (var command = new SqlCommand("UPDATE [DocFiles] SET FileContent = @bindata WHERE ID = @id", connection))
                        {
                            command.CommandTimeout = 3600;
                            command.Parameters.AddWithValue("@id", docFile.ID);
                            // This overload of File.Open shares the file with no one, so the
                            // upload fails if another program has the file open. WriteMediaFile
                            // opens its file with FileShare.ReadWrite instead.
                            using (var inputFileStream = File.Open(filePath, FileMode.Open, FileAccess.Read))
                            {
                                using (var customSqlFileStream = new CustomSqlFileStream(inputFileStream, fileName))
                                {
                                    // Adding the current event delegates copies their invocation
                                    // lists as they are now, so handlers subscribed after this
                                    // point are not forwarded to the stream.
                                    if (CompleteSuccessEvent != null)
                                        customSqlFileStream.CompleteSuccessEvent += CompleteSuccessEvent;
                                    if (ProgressEvent != null) customSqlFileStream.ProgressEvent += ProgressEvent;
                                    // A Stream given as the value with size -1 is sent as a
                                    // max-length binary value, which SqlClient reads from the
                                    // stream while the command runs rather than loading it all
                                    // first.
                                    command.Parameters.Add("@bindata", SqlDbType.Binary, -1).Value = customSqlFileStream;
                                    try
                                    {
                                        // When the token is cancelled, the command is aborted and
                                        // throws, and the exception passes through the finally
                                        // below to the catch.
                                        await command.ExecuteNonQueryAsync(this._cancelToken.Token);
                                    }
                                    finally
                                    {
                                        // This runs whether the command succeeded or failed, and
                                        // it reads the shared token, so a cancellation made at any
                                        // earlier point removes the row even if the upload itself
                                        // finished.
                                        if (_cancelToken.IsCancellationRequested)
                                        {
                                            db.DocFiles.Remove(docFile);
                                            db.SaveChanges();
                                        }
                                    }
                                }
                            }
                        }
                        GC.Collect();
                    }
                    catch (Exception e)
                    {
                        // When cancelled, the finally above has already removed the row, so
                        // removal is attempted here only for other failures. Errors from the
                        // removal are ignored so the original exception still gets logged and
                        // reported.
                        if (!_cancelToken.IsCancellationRequested)
                        {
                            try
                            {
                                db.DocFiles.Remove(docFile);
                                db.SaveChanges();
                            }
                            catch
                            {
                                //Ignored
                            }
                        }
                        Log.WriteLog(LogLevel.Error, "SqlFsHelper.WriteDocFile()", "Klaida irasinejant dokumenta.", e);
                        ReportComplete(false);
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when the first insert or the connection setup fails. The removal may
                // itself fail for a row that was never saved, and that error is ignored.
                try
                {
                    db.DocFiles.Remove(docFile);
                    db.SaveChanges();
                }
                catch
                {
                    //Ignored
                }
                Log.WriteLog(LogLevel.Error, "SQLFSHelper.WriteDocFile()", "Klaida irasinejant dokumenta", e);
                ReportComplete(false);
            }
        }

        /// <summary>
        /// Pradeda irasyti thumbnaila i db
        /// </summary>        
        /// <param name="media">Media irasas</param>
        /// <param name="fileName">Failo vardas</param>
        /// <param name="filePath">Failo kelias</param>
        /// <param name="db">Duomenu bazes kontekstas</param>
        private async Task CreateThumbnail(PartsMedia media, string fileName, string filePath, SmartDbContext db)
        {
            // The media type code picks the thumbnail: "a", "v" and "p" store the audio, video and
            // presentation icons, "m" chooses an icon by file extension, and "i" builds resized
            // images from the file. A null or any other code stores no thumbnail at all.
            string str = media.MediaType;
            if (str != null)
            {
                switch (str)
                {
                    case "a":
                        await UpdateThumbnail(media.ID, _audTmhbUri);
                        break;
                    case "v":
                        await UpdateThumbnail(media.ID, _vidTmhbUri);
                        break;
                    case "p":
                        await UpdateThumbnail(media.ID, _pptTmhbUri);
                        break;
                    case "m":
                        string thmbUri = GetMiscFileThumbUri(fileName);
                        await UpdateThumbnail(media.ID, thmbUri);
                        break;
                    case "i":
                        // For images, all three thumbnail columns are filled; the other types only
                        // fill the small Thumbnail column through UpdateThumbnail.
                        await CreateImageThumbnail(media, filePath, db);
                        return;
                    default:
                        break;
                }  
            }
        }

        /// <summary>
        /// Grazina thumbnail uri
        /// </summary>
        /// <param name="fileName">Failo vardas</param>
        private string GetMiscFileThumbUri(string fileName)
        {
            // For example, "report.PDF" gives ".pdf" and the PDF icon, "notes" has no extension
            // and gets the generic file icon, and ".pptx" is not in any list, so it gets the
            // generic icon too.
            if (fileName.IsNullOrEmpty()) return _fileTmhbUri;
            string ext = Path.GetExtension(fileName).ToLower();
            if (ext.IsNullOrEmpty()) return _fileTmhbUri;
            string[] wordExt = {".doc", ".docx"};
            string[] excelExt = {".xls", ".xlsx"};
            string[] pdfExt = {".pdf"};
            string[] txtExt = {".txt"};
            // Extensions are matched in lower case, so ".DOC" gets the Word icon too.
            if (wordExt.Contains(ext))
            {
                return _docTmhbUri;            
            }
            if (excelExt.Contains(ext))
            {
                return _xlsTmhbUri;
            }
            if (pdfExt.Contains(ext))
            {
                return _pdfTmhbUri;
            }
            if (txtExt.Contains(ext))
            {
                return _txtTmhbUri;
            }
            return _fileTmhbUri;
        }

        /// <summary>
        /// Atnaujina thumbnail
        /// </summary>
        private async Task UpdateThumbnail(int id, string thmbUri)
        {
            // Re-encodes the packed resource image as an interlaced PNG in memory and streams it
            // into PartsMedia.Thumbnail. Errors are not caught here, so when this is called from
            // WriteMediaFile a failure there removes the new row.
            var encoder = new PngBitmapEncoder();
            using (var stream = new MemoryStream())
            {
                var image = new BitmapImage(new Uri(thmbUri, UriKind.Absolute));
                encoder.Interlace = PngInterlaceOption.On;
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(stream);
                // The encoder leaves the position at the end of the stream, so it is rewound
                // before the upload reads from it.
                stream.Position = 0;
                using (var connection = new SqlConnection(_connStringBuilder.ToString()))
                {
                    await connection.OpenAsync();
                    using (var command = new SqlCommand("UPDATE [PartsMedia] SET Thumbnail = @bindata WHERE ID = @id",
                                    connection))
                    {
                        command.CommandTimeout = 3600;
                        command.Parameters.AddWithValue("@id", id);
                        using (var inputFileStream = new CustomSqlFileStream(stream, "thumb"))
                        {
                            command.Parameters.Add("@bindata", SqlDbType.Binary, -1).Value = inputFileStream;
                            await command.ExecuteNonQueryAsync(this._cancelToken.Token);
                        }
                    }
                }
                GC.Collect();
            }
        }

        /// <summary>
        /// Pradeda asinchronini thumbnailo iraso issaugojima
        /// </summary>
        public async Task ReadMediaThumbFile(string fileName, string filePath, int id)
        {
            // Reads only the small Thumbnail column. No CommandTimeout is set, so SqlCommand's
            // default of 30 seconds applies, unlike the one hour used by the other reads.
            try
            {
                // The existing file is removed first, as in ReadDocFile, so a failure leaves
                // nothing at filePath.
                if (File.Exists(filePath)) File.Delete(filePath);
                using (var connection = new SqlConnection(_connStringBuilder.ToString()))
                {
                    await connection.OpenAsync();
                        using (var command = new SqlCommand("SELECT DATALENGTH([Thumbnail]), [Thumbnail] FROM [PartsMedia] WHERE ID = @id", connection))
                    {
                        command.Parameters.AddWithValue("@id", id);
                        await ReadSqlFile(command, fileName, filePath);
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(LogLevel.Error, "SQLFSHelper.ReadMediaThumbFile()", "Klaida skaitant thumbnail", e);
                ReportComplete(false);
            }
        }

        /// <summary>
        /// Nuskaito media faila is [PartsMedia] lenteles
        /// </summary>
        public async Task ReadMediaFile(string filePath, int id)
        {
            // Also used by CreateImageThumbnailBySize to fetch the stored original when thumbnails
            // are rebuilt from the database.
            try
            {
                var fileName = string.Empty;
                if (File.Exists(filePath)) File.Delete(filePath);
                using (var connection = new SqlConnection(_connStringBuilder.ToString()))
                {
                    await connection.OpenAsync();
                    using (var command = new SqlCommand("SELECT DATALENGTH([FileContent]), [FileContent] FROM [PartsMedia] WHERE ID = @id", connection))
                    {
                        command.CommandTimeout = 3600;
                        command.Parameters.AddWithValue("@id", id);
                        await ReadSqlFile(command, fileName, filePath);
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(LogLevel.Error, "SQLFSHelper.ReadMediaFile()", "Klaida skaitant media", e);
                ReportComplete(false);
            }
        }

        /// <summary>
        /// Shared by the three read methods. Any row, null or zero-length problem ends in
        /// ReportComplete(false) and leaves no file. A successful copy is announced only by the
        /// CustomSqlFileStream events.
        /// </summary>
        private async Task ReadSqlFile(SqlCommand command, string fileName, string filePath)
        {
            try
            {
                // SequentialAccess lets the blob be streamed instead of buffered whole, but the
                // columns must then be read in order, which is why the length at ordinal 0 is read
                // before GetStream(1).
                using (var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess))
                {
                    if (await reader.ReadAsync())
                    {
                        if (!await reader.IsDBNullAsync(0))
                        {
                            // DATALENGTH comes back as bigint and is cast to int here, so content
                            // past int.MaxValue bytes would wrap to a wrong length. A length of
                            // zero returns before the output file is created, so empty content
                            // leaves no file on disk and completes unsuccessfully.
                            var fileSize = (int)reader.GetInt64(0);
                            if (fileSize == 0)
                            {
                                ReportComplete(false);
                                return;
                            }
                            using (var outFs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                            {
                                using(var customSqlStream = new CustomSqlFileStream(reader.GetStream(1), fileName))
                                {
                                    // Hands the stream the total byte count from DATALENGTH; the
                                    // reader's stream itself does not report a length.
                                    customSqlStream.SetSqlLength(fileSize);
                                    if (CompleteSuccessEvent != null)
                                        customSqlStream.CompleteSuccessEvent += CompleteSuccessEvent;
                                    if(ProgressEvent != null) customSqlStream.ProgressEvent += ProgressEvent;
                                    try
                                    {
                                        // 81920 bytes is the buffer size per read. The token lets
                                        // Cancel stop the copy between reads.
                                        await customSqlStream.CopyToAsync(outFs, 81920, _cancelToken.Token);
                                    }
                                    finally
                                    {
                                        // On cancellation the partial file is removed. outFs is
                                        // disposed first so that its handle no longer holds the
                                        // file when File.Delete runs, and the later dispose by
                                        // using does nothing more.
                                        if (_cancelToken.IsCancellationRequested)
                                        {
                                            outFs.Dispose();
                                            if (File.Exists(filePath)) File.Delete(filePath);
                                        }
                                    }
                                }
                            }
                        }
                        else ReportComplete(false);
                    }
                    else ReportComplete(false);
                }
            }
            catch (Exception e)
            {
                // Any read or write error removes the partly written file. The exception ends
                // here, so the calling method's catch does not see it.
                ReportComplete(false);
                if (File.Exists(filePath)) File.Delete(filePath);
                Log.WriteLog(LogLevel.Error, "SqlFsHelper.SaveSqlFile()", "Klaida saugant faila.", e);
            }
            GC.Collect();
        }

        /// <summary>
        /// Pradeda irasyti faila i db
        /// </summary>        
        /// <param name="partId">PartId, nurodo iraso Id</param>
        public async Task WriteMediaFile(string fileName, string mediaType, int partId, string fileToUploadPath)
        {
            // Inserts the PartsMedia row, stores the thumbnail or thumbnails, and only then
            // streams the file itself into FileContent, so a thumbnail error stops the process
            // before any content is uploaded.
            try
            {
                SmartDbContext db = new SmartDbContext(false);
                PartsMedia tmpMedia = new PartsMedia
                {
                    GUID = Guid.NewGuid(),
                    FileName = fileName,
                    MediaName = Path.GetFileNameWithoutExtension(fileName),
                    IsDeleted = false,
                    MediaType = mediaType,
                    PartID = partId,
                    FileContent = new byte[] { },
                    TmpData = new byte[] { },
                };
                PartsMedia media = tmpMedia;
                db.PartsMedias.Add(media);
                // SaveChanges assigns media.ID, which the thumbnail updates and the content UPDATE
                // both need.
                db.SaveChanges();
                using (var connection = new SqlConnection(_connStringBuilder.ToString()))
                {
                    try
                    {
                        // The thumbnail methods open their own connections, so this runs before
                        // this method's connection is opened.
                        await CreateThumbnail(media, fileName, fileToUploadPath, db);
                        await connection.OpenAsync();
                        using (var command = new SqlCommand("UPDATE [PartsMedia] SET FileContent = @bindata WHERE ID = @id", connection))
                        {
                            command.CommandTimeout = 3600;
                            command.Parameters.AddWithValue("@id", media.ID);
                            // The file is opened for reading only, and other programs may keep it
                            // open while uploading.
                            using (var inputFileStream = File.Open(fileToUploadPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                using (var customSqlFileStream = new CustomSqlFileStream(inputFileStream, fileName))
                                {
                                    if (CompleteSuccessEvent != null)
                                        customSqlFileStream.CompleteSuccessEvent += CompleteSuccessEvent;
                                    if (ProgressEvent != null) customSqlFileStream.ProgressEvent += ProgressEvent;
                                    command.Parameters.Add("@bindata", SqlDbType.Binary, -1).Value = customSqlFileStream;
                                    try
                                    {
                                        await command.ExecuteNonQueryAsync(this._cancelToken.Token);
                                    }
                                    finally
                                    {
                                        // After Remove and SaveChanges, Entity Framework detaches
                                        // the entity, and the catch below checks for that state so
                                        // the row is not removed twice.
                                        if (_cancelToken.IsCancellationRequested)
                                        {
                                            db.PartsMedias.Remove(media);
                                            db.SaveChanges();
                                        }
                                    }
                                }
                            }
                        }
                        GC.Collect();
                    }
                    catch (Exception e)
                    {
                        // Every failed or cancelled upload removes the row, unless the finally
                        // above already did.
                        if (db.Entry(media).State != System.Data.Entity.EntityState.Detached)
                        {
                            try
                            {
                                db.PartsMedias.Remove(media);
                                db.SaveChanges();
                            }
                            catch
                            {
                                //Ignored
                            }
                        }
                        Log.WriteLog(LogLevel.Error, "SqlFsHelper.WriteMediaFile()", "Klaida irasinejant media.", e);
                        ReportComplete(false);
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(LogLevel.Error, "SQLFSHelper.WriteMediaFile()", "Klaida irasinejant media", e);
                ReportComplete(false);
            }
        }

        /// <summary>
        /// Runs the three sizes one after another, small, medium and large. Each pass opens the
        /// source image again, and when fromDb is true each pass downloads the stored file again.
        /// </summary>
        private async Task CreateImageThumbnail(PartsMedia media, string fileToUploadPath, SmartDbContext db, bool fromDb = false)
        {
            await CreateImageThumbnailBySize(media, fileToUploadPath, db, ImageUtils.ThumbnailSizeSmall, fromDb);
            await CreateImageThumbnailBySize(media, fileToUploadPath, db, ImageUtils.ThumbnailSizeMedium, fromDb);
            await CreateImageThumbnailBySize(media, fileToUploadPath, db, ImageUtils.ThumbnailSizeLarge, fromDb);
        }

        private async Task CreateImageThumbnailBySize(PartsMedia media, string fileToUploadPath, SmartDbContext db, int height, bool fromDb = false)
        {
            string tempPath = Path.GetTempPath();
            // Temp names are built from the media GUID and the original extension. The "_thmb"
            // output name is used only for the later delete in fromDb mode; resized images are
            // held in memory.
            string inputFile = string.Format(@"{0}\{1}{2}", tempPath, media.GUID, Path.GetExtension(media.FileName));
            string outputFile = string.Format(@"{0}\{1}{2}_thmb", tempPath, media.GUID, Path.GetExtension(media.FileName));
            // ReadMediaFile raises this helper's events and does not rethrow, so a failed download
            // shows up here only when Image.FromFile throws for the missing file.
            if (fromDb) await ReadMediaFile(inputFile, media.ID);
            else inputFile = fileToUploadPath;

            var image = System.Drawing.Image.FromFile(inputFile);
            Stream inputFileStream;
            // An image that is less than 30 pixels larger than the target height in either
            // dimension is stored unchanged. For example, with a target of 200, a 1000x220 image
            // is stored as it is, because 220 < 230.
            if (image.Width < height + 30 || image.Height < height + 30)
            {
                outputFile = inputFile;
                inputFileStream = new FileStream(outputFile, FileMode.Open, FileAccess.Read);
            }
            else
            {
                // The width keeps the aspect ratio and is truncated. For example, a 1600x1200
                // image with a target height of 200 gives a ratio of 1.333 and a width of
                // (int)266.67 = 266.
                float ratio = (float) image.Width/image.Height;
                int width = (int) (height*ratio);
                Bitmap newImage = new Bitmap(width, height);
                using (Graphics g = Graphics.FromImage(newImage))
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    g.DrawImage(image, new Rectangle(0, 0, width, height));
                }
                inputFileStream = new MemoryStream();
                // Resized thumbnails are saved as uncompressed BMP, whatever the input format was,
                // and the stream is rewound so the upload reads from the start.
                newImage.Save(inputFileStream, System.Drawing.Imaging.ImageFormat.Bmp);
                inputFileStream.Position = 0;
                newImage.Dispose();
            }
            image.Dispose();
            string sql;
            // Switch case labels must be constants, so the ImageUtils sizes are compile-time
            // values. Any other height writes to the small Thumbnail column.
            switch (height)
            {
                case ImageUtils.ThumbnailSizeSmall:
                    sql = "UPDATE [PartsMedia] SET Thumbnail = @bindata WHERE ID = @id";
                    break;
                case ImageUtils.ThumbnailSizeMedium:
                    sql = "UPDATE [PartsMedia] SET ThumbnailMedium = @bindata WHERE ID = @id";
                    break;
                case ImageUtils.ThumbnailSizeLarge:
                    sql = "UPDATE [PartsMedia] SET ThumbnailLarge = @bindata WHERE ID = @id";
                    break;
                default:
                    sql = "UPDATE [PartsMedia] SET Thumbnail = @bindata WHERE ID = @id";
                    break;
            }
            
            using (var connection = new SqlConnection(_connStringBuilder.ToString()))
            {
                await connection.OpenAsync();
                using (var command = new SqlCommand(sql, connection))
                {
                    command.CommandTimeout = 3600;
                    command.Parameters.AddWithValue("@id", media.ID);
                    using (var customSqlFileStream = new CustomSqlFileStream(inputFileStream, "thumb"))
                    {
                        command.Parameters.Add("@bindata", SqlDbType.Binary, -1).Value = customSqlFileStream;
                        await command.ExecuteNonQueryAsync(this._cancelToken.Token);
                    }
                }
            }
            // In the unchanged-image branch this stream holds the source file open until here, so
            // the temp files can only be deleted after it is closed.
            inputFileStream.Close();
            inputFileStream.Dispose();
            GC.Collect();
            // Temp files are cleaned up only when the source was downloaded. Otherwise inputFile
            // is the caller's upload file and is kept. File.Delete does not throw for a path that
            // was never created.
            if (fromDb)
            {
                File.Delete(inputFile);
                File.Delete(outputFile);
            }
        }

        /// <summary>
        /// Atsaukia siuntima/atsisiuntima
        /// </summary>
        public void Cancel()
        {
            // Signals the shared token, so an ExecuteNonQueryAsync or CopyToAsync already running
            // throws or stops, and the methods above then remove the uploaded row or the partial
            // file. Passing false runs every registered callback before any exceptions from them
            // are collected.
            Log.WriteLog(LogLevel.Info, "SQLFSHelper.Cancel()","Atsauktas media gavimas/siuntimas.");
            _cancelToken.Cancel(false);
            GC.Collect();
        }
    }
}
