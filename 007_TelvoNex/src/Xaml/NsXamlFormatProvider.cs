/*
 * Exports a Telerik RadDocument to XAML in which each image, when media download is on, is saved
 * as a file in a "<guid>.media" folder under a document directory and replaced by a short
 * ImageInline element carrying size, tag and extension. On import, each image without raw data is
 * filled from a matching file in that folder. The constructor hooks one handler into the import
 * settings and one into the export settings. Both handlers read the static folder, GUID, config
 * and download values, so these must be set before Import or Export runs. When a tag does not name
 * a file directly, both directions look it up as a GUID in PartsMedias to build a structured tag.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Telerik.Windows.Media.Imaging.FormatProviders;
using Telerik.Windows.Documents.Model;
using System.Drawing;
using Galvetix.Telerik.Extensions.DataObjects;
using Telerik.Windows.Documents.FormatProviders.Xaml;
using System.IO;
using Galvetix.Base.Utils;
using System.Linq;
using System.Globalization;
using Telerik.Windows.Media.Imaging;

namespace TelvoNex.Xaml
{
    /// <summary>
    /// Telerik XAML provider that writes embedded images out to a per-document media folder on
    /// export and reads them back on import. All settings are static and shared by every instance,
    /// so each user sets its folder and GUID right before its own import or export.
    /// </summary>
    public class NsXamlFormatProvider : XamlFormatProvider
    {
        /// <summary>
        /// Images are compared with this height, within 0.01, to set the third
        /// RadDocumentMediaTagHelper argument; a height of 120.004 matches and 120.02 does not.
        /// </summary>
        private const double IMAGE_WITH_LIST_HEIGHT = 120;

        /// <summary>
        /// Static backing fields: the last folder and GUID set, by any instance, are the ones used.
        /// </summary>
        private static bool _useConfig = false;
        private static string _docDir;
        private static string _docGuid;
        private static PngFormatProvider _pngFormatProvider;
        private static JpegFormatProvider _jpegFormatProvider;

        /// <summary>
        /// Passed to every SmartDbContext that the image handlers create.
        /// </summary>
        public bool UseConfig
        {
            get { return _useConfig; }
            set { _useConfig = value; }
        }

        /// <summary>
        /// When false, both image handlers return before any check or file work, so no document
        /// GUID is needed.
        /// </summary>
        public bool DownloadMedia
        {
            get { return _downloadMedia; }
            set { _downloadMedia = value; }
        }

        public string DocumentDir
        {
            get { return _docDir; }
            set { _docDir = value; }
        }

        public string DocumentGuid
        {
            get { return _docGuid; }
            set { _docGuid = value; }
        }

        /// <summary>
        /// Created on first access and then reused by every instance.
        /// </summary>
        private static PngFormatProvider PngFormatProvider
        {
            get
            {
                if (_pngFormatProvider == null)
                    _pngFormatProvider = new PngFormatProvider();
                return _pngFormatProvider;
            }
        }

        private static JpegFormatProvider JpegFormatProvider
        {
            get
            {
                if (_jpegFormatProvider == null)
                    _jpegFormatProvider = new JpegFormatProvider();
                return _jpegFormatProvider;
            }
        }

        /// <summary>
        /// Each access rebuilds the catalog path, creating the document and media folders if they
        /// are missing.
        /// </summary>
        private static DirectoryInfo RootDir
        {
            get
            {
                return new DirectoryInfo(GetImagesCatalogPath());
            }
        }

        /// <summary>
        /// ImageExportingEvent mode makes the exporter raise ImageExporting for each image, so
        /// settings_ImageExporting can write the file and supply that image's XAML.
        /// </summary>
        public NsXamlFormatProvider()
        {
            ExportSettings = new XamlExportSettings
            {
                ImageExportMode = ImageExportMode.ImageExportingEvent
            };
            ExportSettings.ImageExporting += settings_ImageExporting;
            ImportSettings = new XamlImportSettings();
            ImportSettings.ImageImported += importSettings_ImageImported;
        }

        private static bool _downloadMedia = true;

        /// <summary>
        /// Runs once per imported image; any exception in the file or database work is logged
        /// rather than thrown, and the image is left without data.
        /// </summary>
        private void importSettings_ImageImported(object sender, ImageImportedEventArgs e)
        {
            if (!_downloadMedia) return;
            // This check comes before the raw-data test, so a missing GUID fails the import even
            // when every image is already embedded.
            if (DocumentGuid.IsNullOrEmpty()) throw new ArgumentException("No document Guid defined");

            if (!e.Image.RawData.IsNullOrEmpty()) return;
            try
            {
                FileInfo imageFile;
                RadDocumentMediaTagHelper tag = RadDocumentMediaTagHelper.ToDto(e.Image.Tag);
                // A structured tag gives its file name; otherwise the raw tag is the name, and the
                // wildcard accepts any extension.
                string tagFileName = tag == null ? e.Image.Tag : tag.FileName();
                var files = RootDir.GetFiles(string.Format("{0}.*", tagFileName));
                if (files.Length > 0)
                {
                    // When several files match, the first one returned is used.
                    imageFile = files[0];
                }
                else
                {
                    Guid guidP;
                    // If the tag is not a GUID, guidP stays Guid.Empty and the query looks for
                    // that value.
                    Guid.TryParse(e.Image.Tag, out guidP);
                    var db = new SYVORA.SmartDbContext(_useConfig);
                    var part = (from p in db.PartsMedias
                                where p.GUID == guidP
                                select new
                                {
                                    p.GUID,
                                    p.MediaType
                                }).FirstOrDefault();

                    if (part != null)
                    {
                        // The third flag is true for non-image media, and for images only when the
                        // height is 120 within 0.01, as on export.
                        var entity = new RadDocumentMediaTagHelper(part.GUID.ToString(), part.MediaType, (part.MediaType != "i" || (part.MediaType == "i" && Math.Abs(e.Image.Height - IMAGE_WITH_LIST_HEIGHT) < 0.01)));
                        var files1 = RootDir.GetFiles(string.Format("{0}.*", entity.FileName()));
                        if (files1.Length > 0)
                        {
                            imageFile = files1[0];
                            // The tag is rewritten in structured form, so GetMediaEntity and later
                            // exports can read the GUID from it.
                            e.Image.Tag = entity.ToString();
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                // The file stays open only while ImageInline reads it; the document's image then
                // takes that RawData.
                using (var fileStream = new FileStream(imageFile.FullName, FileMode.Open))
                {
                    var image = new ImageInline(fileStream);
                    e.Image.RawData = image.RawData;
                    image = null;
                }
            }
            catch(Exception e1)
            {
                Log.WriteLog(LogLevel.Error, "NsXamlFormatProvider", "Error in importSettings_ImageImported", e1);
            }
        }

        /// <summary>
        /// Gives each image a structured tag, stores its pixels in the catalog and sets XamlContent
        /// to a reference element instead of the image data.
        /// </summary>
        private void settings_ImageExporting(object sender, ImageExportingEventArgs e)
        {
            if (!_downloadMedia) return;
            if (DocumentGuid.IsNullOrEmpty()) throw new ArgumentException("No document Guid defined");
            if (!string.IsNullOrEmpty(e.Image.Tag))
            {
                var tag = RadDocumentMediaTagHelper.ToDto(e.Image.Tag);

                // An unstructured tag is treated as a PartsMedias GUID and converted when a row
                // matches; otherwise it is kept unchanged.
                e.Image.Tag = tag == null ? TagToRadDocumentMediaTag(e) : ((RadDocumentMediaTagHelper) tag).ToString();

                SaveImageToFile(e);
            }
            else
            {
                // A new untagged image gets a 10-character random name and media type "i", with
                // the flag set from the height test.
                var newTag = new RadDocumentMediaTagHelper(RandomValueGenerator.RandomStringWithDigits(10), "i", (Math.Abs(e.Image.Height - IMAGE_WITH_LIST_HEIGHT) < 0.01));
                e.Image.Tag = newTag.ToString();
                SaveImageToFile(e);
            }
        }

        private string TagToRadDocumentMediaTag(ImageExportingEventArgs e)
        {
            try
            {
                /*
                *Not a newly entered image
                */
                Guid guidP;
                // A tag that fails to parse is looked up as Guid.Empty; any database error returns
                // the tag unchanged.
                Guid.TryParse(e.Image.Tag, out guidP);
                var db = new SYVORA.SmartDbContext(_useConfig);
                var part = (from p in db.PartsMedias
                            where p.GUID == guidP
                            select new
                            {
                                p.GUID,
                                p.MediaType
                            }).FirstOrDefault();

                // Here the image flag is true when the height is 120, the same test as on import.
                return part != null
                    ? new RadDocumentMediaTagHelper(part.GUID.ToString(), part.MediaType, (part.MediaType != "i" || (part.MediaType == "i" && Math.Abs(e.Image.Height - 120) < 0.01))).ToString()
                    : e.Image.Tag;
            }
            catch
            {
                return e.Image.Tag;
            }
        }

        private void SaveImageToFile(ImageExportingEventArgs e)
        {
            var imageTag = RadDocumentMediaTagHelper.ToDto(e.Image.Tag);
            var imageExtension = GetImageExtension(e.Image);
            // For example, a tag file name X with no image extension gives the path
            // <catalog>X.png.
            string name = imageTag != null ? imageTag.FileName() : e.Image.Tag;
            name = name + "." + imageExtension;
            string catalog = GetImagesCatalogPath();
            string p = catalog + (name);
            // A file is written only when the path stays inside the catalog, no file of that name
            // exists yet and the image has a source. An existing file is therefore reused, not
            // overwritten.
            if (IsInCatalog(catalog, p) && !File.Exists(p) && e.Image.ImageSource != null)
            {
                // NQ#: 32 Under certain conditions, when an image is displayed as a thumbnail with a link to the full-size version, attempts to open the link may generate errors about a file being locked or in use by another process.
                using (var f = new FileStream(p, FileMode.OpenOrCreate))
                {
                    // Any extension that contains "png", in any case, is encoded as PNG; every
                    // other extension is encoded as JPEG.
                    if (imageExtension.ToLower().Contains("png"))
                        PngFormatProvider.Export(new RadBitmap((BitmapSource) e.Image.ImageSource), f);
                    else
                        JpegFormatProvider.Export(new RadBitmap((BitmapSource) e.Image.ImageSource), f);
                }

                // Both branches emit the same element, so the XAML points to the file whether or
                // not it was written on this export.
                e.XamlContent = string.Format("{0}<t:ImageInline Width=\"{1}\" Height=\"{2}\" Tag=\"{3}\" Extension=\"{4}\"/>{5}", Environment.NewLine,
                    DoubleToString(e.Image.Width),
                    DoubleToString(e.Image.Height), e.Image.Tag,imageExtension,Environment.NewLine
                    );
            }
            else
            {
                e.XamlContent = string.Format("{0}<t:ImageInline Width=\"{1}\" Height=\"{2}\" Tag=\"{3}\" Extension=\"{4}\"/>{5}", Environment.NewLine,
                    DoubleToString(e.Image.Width),
                    DoubleToString(e.Image.Height), e.Image.Tag, imageExtension, Environment.NewLine
                    );
            }
        }

        /// <summary>
        /// Resolves both paths and requires the file path to be longer than the catalog and to
        /// start with it, ignoring case. For example, with catalog C:\d\g.media\ the name ..\x.png
        /// resolves to C:\d\x.png and fails.
        /// </summary>
        private static bool IsInCatalog(string catalog, string path)
        {
            string root = Path.GetFullPath(catalog);
            string full = Path.GetFullPath(path);
            return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private static string DoubleToString(double digit)
        {
            // The invariant culture writes a dot as the decimal separator, so attribute values
            // such as 120.5 do not depend on the user's locale.
            return digit.ToString(CultureInfo.InvariantCulture).Replace(',', '.');
        }

        #region GetImageExtension method
        static string GetImageExtension(ImageInline image)
        {
            // A null image or an empty extension defaults to png, which also selects the PNG
            // encoder when the image is saved.
            if (image == null || image.Extension.IsNullOrEmpty()) return "png";
            return image.Extension;
        }
        #endregion

        #region GetImagesCatalogPath method

        static string GetImagesCatalogPath()
        {
            if (!Directory.Exists(_docDir))
                Directory.CreateDirectory(_docDir);
            // For example, docDir D:\docs and GUID abc give D:\docs\abc.media; the trailing
            // backslash added on return lets file names be appended directly.
            string catalog = string.Format(@"{0}\{1}{2}", _docDir, _docGuid, ".media");
            if (!Directory.Exists(catalog))
                Directory.CreateDirectory(catalog);
            return catalog + @"\";
        }
        #endregion
    }
}
