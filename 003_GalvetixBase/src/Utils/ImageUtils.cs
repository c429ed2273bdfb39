/*
 * Makes thumbnail bytes with System.Drawing. Each size variant decodes the image and returns the
 * input unchanged when both sides are already under the target size plus 30 pixels. Otherwise it
 * scales the image so the longer side equals the target and the aspect ratio is kept. Audio and
 * video get fixed images read from embedded resources. GenerateThumbnail chooses among these by
 * media code and size, and every failure comes back as null rather than an exception.
 */
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;

namespace Galvetix.Base.Utils
{
    public class ImageUtils
    {
        /// <summary>
        /// These are pixel targets for the longer side of a thumbnail.
        /// </summary>
        public const int ThumbnailSizeSmall = 120;
        public const int ThumbnailSizeMedium = 180;
        public const int ThumbnailSizeLarge = 240;

        /// <summary>
        /// GenerateThumbnail compares the media type against these one-letter codes. It has no case
        /// for the presentation code, so that code gives null.
        /// </summary>
        public const string MediaTypeImage = "i";
        public const string MediaTypeAudio = "a";
        public const string MediaTypeVideo = "v";
        public const string MediaTypePresentation = "p";

        public static byte[] GetVideoThumbnail()
        {
            // The resource name must match a manifest resource in the assembly running this code.
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Ns.Base.Resources.VideoThumbnail.jpg");
            return stream.ToByteArray();
        }

        public static byte[] GetAudioThumbnail()
        {
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Ns.Base.Resources.AudioThumbnail.jpg");
            return stream.ToByteArray();
        }


        public static byte[] GenerateThumbnailSmall(byte[] fileContent)
        {
            try
            {
                // The MemoryStream must stay open for as long as the decoded Image lives, which is
                // why the two using blocks are nested.
                using (MemoryStream thumbStream = new MemoryStream(fileContent))
                {
                    using (Image img = Image.FromStream(thumbStream))
                    {
                        if (ValidateIsSizeLess(img, ThumbnailSizeSmall))
                        {
                            // Returning the original bytes keeps the source format, whereas a
                            // scaled result is re-encoded by ImageConverter.
                            return fileContent;
                        }
                        return CompareAndGetThumbnail(img, ThumbnailSizeSmall);
                    }
                }
            }
            catch
            {
                // Any failure, such as bytes that are not an image or null content, gives null.
                return null;
            }
        }

        public static byte[] GenerateThumbnailSmall(Stream fileStream)
        {
            try
            {
                // Decoding reads the stream from its current position. The small-image path then
                // rewinds it, so the stream must be seekable.
                using (Image img = Image.FromStream(fileStream))
                {
                    if (ValidateIsSizeLess(img, ThumbnailSizeSmall))
                    {
                        return ToByteArray(fileStream);
                    }

                    return CompareAndGetThumbnail(img, ThumbnailSizeSmall);
                }
            }
            catch
            {
                return null;
            }
        }

        public static byte[] GenerateThumbnailMedium(byte[] fileContent)
        {
            try
            {
                using (MemoryStream thumbStream = new MemoryStream(fileContent))
                {
                    using (Image img = Image.FromStream(thumbStream))
                    {
                        if (ValidateIsSizeLess(img, ThumbnailSizeMedium))
                        {
                            return fileContent;
                        }

                        return CompareAndGetThumbnail(img, ThumbnailSizeMedium);
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        public static byte[] GenerateThumbnailMedium(Stream fileStream)
        {
            try
            {
                using (Image img = Image.FromStream(fileStream))
                {
                    if (ValidateIsSizeLess(img, ThumbnailSizeMedium))
                    {
                        return ToByteArray(fileStream);
                    }

                    return CompareAndGetThumbnail(img, ThumbnailSizeMedium);

                }
            }
            catch
            {
                return null;
            }
        }

        public static byte[] GenerateThumbnailLarge(byte[] fileContent)
        {
            try
            {
                using (MemoryStream thumbStream = new MemoryStream(fileContent))
                {
                    using (Image img = Image.FromStream(thumbStream))
                    {
                        if (ValidateIsSizeLess(img, ThumbnailSizeLarge))
                        {
                            return fileContent;
                        }

                        return CompareAndGetThumbnail(img, ThumbnailSizeLarge);
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        public static byte[] GenerateThumbnailLarge(Stream fileStream)
        {
            try
            {
                using (Image img = Image.FromStream(fileStream))
                {
                    if (ValidateIsSizeLess(img, ThumbnailSizeLarge))
                    {
                        return ToByteArray(fileStream);
                    }

                    return CompareAndGetThumbnail(img, ThumbnailSizeLarge);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the other methods this one is an instance method. A media code or size that
        /// matches no branch gives null.
        /// </summary>
        public byte[] GenerateThumbnail(Stream stream, string mediaType, ThumbnailSizeEnum size)
        {
            try
            {
                switch (mediaType)
                {
                    case MediaTypeAudio:
                        return GetAudioThumbnail();
                    case MediaTypeVideo:
                        return GetVideoThumbnail();
                    case MediaTypeImage:
                        if (size == ThumbnailSizeEnum.Small)
                            return GenerateThumbnailSmall(stream);
                        if (size == ThumbnailSizeEnum.Medium)
                            return GenerateThumbnailMedium(stream);
                        if (size == ThumbnailSizeEnum.Large)
                            return GenerateThumbnailLarge(stream);
                        break;
                }
            }
            catch
            {
                return null;
            }

            return null;

        }

        #region private method


        private static byte[] CompareAndGetThumbnail(Image image, int thumbnail)
        {
            // For an 800x600 image at target 120 the ratio is 0.75, giving 120x90. A 600x800 or
            // square image takes the else branch, so 600x800 gives 90x120. Truncation rounds down:
            // 1000x333 gives 120x39.
            if (image.Width > image.Height)
            {
                var ratio = (float)image.Height / (float)image.Width;
                return GenerateThumbnailImage(image, thumbnail, (int)(thumbnail * ratio));
            }
            else
            {
                var ratio = (float)image.Width / (float)image.Height;
                return GenerateThumbnailImage(image, (int)(thumbnail * ratio), thumbnail);
            }
        }

        private static byte[] GenerateThumbnailImage(Image image, int widht, int height)
        {
            // The blank bitmap has exactly the target size, and the whole source is drawn
            // stretched into it.
            Image thumnail = new Bitmap(widht, height);

            using (Graphics graphic = Graphics.FromImage(thumnail))
            {
                graphic.SmoothingMode = SmoothingMode.HighQuality;
                graphic.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphic.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphic.DrawImage(image, new Rectangle(0, 0, widht, height));

            }

            // The encoding of the returned bytes is chosen by ImageConverter, not taken from the
            // source image.
            ImageConverter converter = new ImageConverter();
            return (byte[])converter.ConvertTo(thumnail, typeof(byte[]));
        }

        private static bool ValidateIsSizeLess(Image image, int thumbnail)
        {
            // With target 120, a 140x149 image passes because both sides are below 150, so it is
            // returned as is. A 150x100 image fails the check and is scaled to 120x80.
            if (image.Width < thumbnail + 30 && image.Height < thumbnail + 30)
                return true;

            return false;
        }

        private static byte[] ToByteArray(Stream stream)
        {
            // The stream is rewound because decoding has already read it, and the whole content
            // must be returned.
            stream.Position = 0;
            return stream.ToByteArray();
        }
        #endregion
    }
}
