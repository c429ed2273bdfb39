/*
 * Stamps a small audio or video icon onto the top-right corner of a main bitmap, and checks image
 * dimensions against a 1920x1080 recommendation. For the icon, Draw(string) loads the icon from an
 * application resource and converts it to a GDI+ bitmap. It then stores the icon and its position
 * in the shared fields, and Draw() paints it onto ImageMain in place. For validation, images can
 * come from a stream, a file path, a base64 string, or a media tag resolved to a file by guid.
 * Each source is reduced to an ImageProperties and then judged by the same size rule; the GUI
 * variants may also ask the user to confirm with a dialog.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using Galvetix.Base.Utils;
using Galvetix.Telerik.Extensions.DataObjects;
using SOLVALIN.MediaWork;
using System.Windows.Forms;

namespace TelvoNex
{
    public class ImgHelper
    {
        /// <summary>
        /// An image fails only when both its width and height are below these thresholds; for
        /// example, 1280x1080 passes because its height is not below 1080.
        /// </summary>
        public const int RecommendedWidth = 1920;
        public const int RecommendedHeight = 1080;

        /// <summary>
        /// Draw paints onto this bitmap in place and returns this same instance, so the caller's
        /// original image is changed.
        /// </summary>
        private Bitmap imageMain;
        private Bitmap imageSmall;
        private Bitmap result;
        /// <summary>
        /// Top-left pixel position of the icon within ImageMain.
        /// </summary>
        private int topXSmall;
        private int topYSmall;

        public Bitmap ImageMain
        {
            get { return imageMain; }
            set { imageMain = value; }
        }

        public Bitmap ImageSmall
        {
            get { return imageSmall; }
            set { imageSmall = value; }
        }

        public Bitmap Result
        {
            get { return result; }
            set { result = value; }
        }

        public int TopXSmall
        {
            get { return topXSmall; }
            set { topXSmall = value; }
        }

        public int TopYSmall
        {
            get { return topYSmall; }
            set { topYSmall = value; }
        }

        /// <summary>
        /// ImageMain must already be set, since its width places the icon; this call replaces
        /// ImageSmall, TopXSmall and TopYSmall.
        /// </summary>
        public Bitmap Draw(string typeMedia)
        {
            string uriPath = "video_doc_icon_small.png";
            // Only "a" and "Garsas" select the audio icon; every other value, null included, gets
            // the video icon.
            if (typeMedia == "a" || typeMedia == "Garsas")
            {
                uriPath = "audio_doc_icon_small.png";
            }

            var bitmapImage = new BitmapImage(new Uri(string.Format("pack://application:,,,/BrireVia;component/Images/Theme/Media/{0}", uriPath),
                UriKind.Absolute));

            // Encoding to JPEG in memory turns the WPF bitmap into bytes that GDI+
            // Image.FromStream can read.
            var encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapImage));

            using (var imageStream = new MemoryStream())
            {
                encoder.Save(imageStream);
                Image imgResult = System.Drawing.Image.FromStream(imageStream);

                // Copying into a new Bitmap detaches the image from the stream, which GDI+ would
                // otherwise need kept open for the image's lifetime; the stream is disposed when
                // the using block ends.
                ImageSmall = new Bitmap(imgResult);
            }

            // Right-aligns the icon: a main width of 1920 and an icon width of 64 give x = 1856,
            // with y at the top edge.
            TopXSmall = ImageMain.Width - ImageSmall.Width;
            TopYSmall = 0;

            return Draw();
        }

        public Bitmap Draw()
        {
            // Both ImageMain and ImageSmall must be set, and Graphics.FromImage throws for bitmaps
            // with an indexed pixel format.
            using (Graphics g = Graphics.FromImage(ImageMain))
            {
                // Draws the icon at its own size with no scaling; any part beyond ImageMain's
                // edges is clipped.
                g.DrawImage(ImageSmall, TopXSmall, TopYSmall, ImageSmall.Width, ImageSmall.Height);
            }

            return ImageMain;
        }
    
        /// <summary>
        /// Gets the width and height of image
        /// </summary>
        /// <param name="stream">The stream of image</param>
        /// <returns></returns>
        public static ImageProperties GetImageProperties(Stream stream)
        {
            try
            {
                // A null stream and an undecodable one both return null, so callers cannot tell
                // them apart.
                if (stream == null) return null;

                Image img = Image.FromStream(stream);

                var width = img.Width;
                var height = img.Height;

                // Only Width and Height are filled; the name fields keep their defaults for stream
                // input.
                var result = new ImageProperties() { Height = height, Width = width };
                img.Dispose();
                return result;
            }
            catch (Exception )
            {
                return null;
            }
        }

        private static ImageProperties GetImageProperties(string path)
        {
            try
            {
                if (path.IsNullOrEmpty()) return null;

                // A string that is not an existing file is retried as base64 image data, so this
                // one parameter accepts either form.
                if (!File.Exists(path))
                {
                    return GetRawDataImageProperties(path);
                }

                Image img = Image.FromFile(path);
  
                int width = img.Width;
                int height = img.Height;

                // Only file input fills Name, which the GUI warning shows.
                var result = new ImageProperties() { Path = path, Name = Path.GetFileName(path), Extension = Path.GetExtension(path), Height = height, Width = width };

                img.Dispose();

                return result;
            }
            catch (Exception )
            {
                return null;
            }
        }

        private static ImageProperties GetRawDataImageProperties(string rawData)
        {
            try
            {
                // Text that is not valid base64 throws here; the catch turns that into null.
                byte[] bytes = Convert.FromBase64String(rawData);
                Stream inpuStream = new MemoryStream(bytes);
                return GetImageProperties(inpuStream);
            }
            catch (Exception )
            {
                return null;
            }
        }

        /// <summary>
        /// Checks if the image specified is within recommended size
        /// </summary>
        /// <param name="rawData">The raw data.</param>
        /// <returns></returns>
        public static bool ValidateImageSize(string rawData)
        {
            // Accepts base64 data only; anything that cannot be decoded into an image returns
            // false.
            ImageProperties props = GetRawDataImageProperties(rawData);

            if (props == null) return false;

            // Example: 1919x1079 fails, while 1920x600 passes.
            if (props.Width < RecommendedWidth && props.Height < RecommendedHeight)
            {
                return false;
            }
            else
                return true;
        }

        public static bool ValidateImageSizeByXamlTag(string documentMediaPath, string tag)
        {
            RadDocumentMediaTagHelper imgInfo = RadDocumentMediaTagHelper.ToDto(tag);
            if (imgInfo == null) return false;
            // Only tags of type "i" are measured; every other media type passes without a check.
            if (imgInfo.Type != "i") return true;

            // An empty path from the lookup still ends as null properties, because decoding an
            // empty string as an image throws and is caught, so the tag fails.
            string path = GetFilePathByName(documentMediaPath, imgInfo.Guid);
            ImageProperties props = GetImageProperties(path);

            if (props == null) return false;

            if (props.Width < RecommendedWidth && props.Height < RecommendedHeight)
            {
                return false;
            }
            else
                return true;
        }

        private static string GetFilePathByName(string documentMediaPath, string guid)
        {
            // A missing directory makes GetFiles throw, and nothing in this path catches it.
            var di = new DirectoryInfo(documentMediaPath);
            var filesInfo = di.GetFiles();
            foreach (var info in filesInfo)
            {
                // The match is exact and case-sensitive on the file name without its extension;
                // the first match wins.
                if (Path.GetFileNameWithoutExtension(info.Name) == guid)
                    return info.FullName;
            }

            return "";
        }

        /// <summary>
        /// Checks if the image in specified path is within recommended size
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="showWarning">Show warning or not</param>
        /// <returns></returns>
        public static bool ValidateImageSizeForGui(string path, bool showWarning = true)
        {
            // The path may be a file name or base64 data, as GetImageProperties(string) allows
            // either.
            ImageProperties props = GetImageProperties(path);
            return ValidateImageSizeInternal(props, showWarning);
        }
        public static bool ValidateImageSizeForGui(Stream stream, bool showWarning = true)
        {
            ImageProperties props = GetImageProperties(stream);
            return ValidateImageSizeInternal(props, showWarning);
        }

        private static bool ValidateImageSizeInternal(ImageProperties props, bool showWarning)
        {
            // Unlike ValidateImageSize, unreadable input passes here.
            if (props == null) return true;

            // With showWarning false the method returns true for any size.
            if (showWarning && props.Width < RecommendedWidth && props.Height < RecommendedHeight)
            {
                var res = MessageBox.Show(string.Format("Paveikslėlis {0} neatitinka rekomenduojamo minimalaus ({1}x{2}) dydžio. Paveikslėlio išmatavimai: {3}x{4}.\nAr norite tikrai norite naudoti tokį paveikslėlį?",
                               props.Name, RecommendedWidth, RecommendedHeight, props.Width, props.Height),
                               "Įspėjimas",MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);

                if (res == DialogResult.Cancel)
                {
                    return false;
                }
                else if (res == DialogResult.OK)
                {
                    return true;
                }
            }

            // Reached when no warning was needed or shown.
            return true;
        }
    }
}
