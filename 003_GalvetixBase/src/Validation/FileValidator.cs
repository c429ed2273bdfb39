/*
 * Checks uploaded files three ways: the name extension against an allowed list, the declared
 * content type through the MediaContent map, and the leading bytes of a stream against known
 * signatures. For the byte check, GetEnumExtension walks candidate types in order. For each one it
 * calls SetByteHeaders to load that type's signatures into the per-thread fields, then calls the
 * private IsValidFile(Stream) to compare them with the stream's first bytes, and the first match
 * wins. The public IsValid* methods and GetFileExtension only choose which candidate list to walk,
 * and the GetValid*Formats methods turn those lists into display text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Galvetix.Base.Validation
{
    /// <summary>
    /// Static checks for upload files by name extension, declared content type and leading bytes.
    /// The byte check keeps its current signature list in per-thread static fields, so calls from
    /// several threads at once do not interfere.
    /// </summary>
    public static class FileValidator
    {
        /// <summary>
        /// Signature list for the extension being tested. It is per-thread state that SetByteHeaders
        /// overwrites.
        /// </summary>
        [ThreadStatic]
        private static byte[][] _headers = new byte[0][];
        /// <summary>
        /// Allowed types for the image extension, byte and format-string checks; the content-type
        /// checks use the separate ValidMediaContent* arrays below, so editing this array does not
        /// change IsValidImageMediaContent.
        /// </summary>
        public static readonly FileExtention[] ValidImages = { FileExtention.BMP, FileExtention.JPEG, FileExtention.JPG, FileExtention.PNG, FileExtention.GIF };
        public static readonly FileExtention[] ValidVideos = { FileExtention.MP4, FileExtention.AVI, FileExtention.WMV, FileExtention.MOV };
        public static readonly FileExtention[] ValidAudios = { FileExtention.MP3 };
        public static readonly FileExtention[] ValidPresentation = { FileExtention.PPTX };
        /// <summary>
        /// Holds one entry under key 0, replaced by a new dictionary on each SetByteHeaders call;
        /// IsValidFile(Stream) reads only that entry, so SetByteHeaders must run before it on the
        /// same thread.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<int, byte[][]> _definedHeaders = new Dictionary<int, byte[][]>(2);

        /// <summary>
        /// Serves both as a whitelist and as a search order. IsValidFile(stream, types) throws for
        /// any type missing here, and GetFileExtension returns the first entry whose signature
        /// matches. Where types share a signature the earlier one is reported: JPG for the five
        /// types starting 0xFF 0xD8, XLSX for XLSX/DOCX/PPTX, XLS for XLS/DOC, ASF for WMV data,
        /// and M4A for data matching MP4's third signature. NO never matches, since it gets an
        /// empty signature list.
        /// </summary>
        public static readonly FileExtention[] AllFormats = 
        {
            FileExtention.NO, FileExtention.M4A, FileExtention.AVI, FileExtention.ASF, FileExtention.WMV, 
            FileExtention.MOV, FileExtention.MPG, FileExtention.MP4, FileExtention.MP3, FileExtention.FLV, 
            FileExtention.JPG, FileExtention.JPEG, FileExtention.JPE, FileExtention.JFIF, FileExtention.JIF, 
            FileExtention.BMP, FileExtention.PNG, FileExtention.TIFF, FileExtention.GIF,
            FileExtention.XLSX, FileExtention.DOCX, FileExtention.PPTX, FileExtention.XLS, 
            FileExtention.DOC
        };

        public static readonly FileExtention[] ValidMediaContentImages = { FileExtention.BMP, FileExtention.JPEG, FileExtention.JPG, FileExtention.PNG, FileExtention.GIF };
        public static readonly FileExtention[] ValidMediaContentVideos = { FileExtention.MP4, FileExtention.AVI, FileExtention.WMV, FileExtention.MOV };
        public static readonly FileExtention[] ValidMediaContentAudios = { FileExtention.MP3 };
        public static readonly FileExtention[] ValidMediaContentPresentations = { FileExtention.PPTX };
        /// <summary>
        /// Looked up with the default ordinal, case-sensitive comparer, so "image/PNG" or
        /// "Video/mp4" is not found; several keys may map to one type, as audio/mp3 and audio/mpeg
        /// both do.
        /// </summary>
        public static Dictionary<string, FileExtention> MediaContent = new Dictionary<string, FileExtention>()
        {
            { "application/vnd.openxmlformats-officedocument.presentationml.presentation", FileExtention.PPTX },
            { "audio/mp3", FileExtention.MP3 },
            { "audio/mpeg", FileExtention.MP3 },
            { "video/f4v", FileExtention.F4V },
            { "video/m4a", FileExtention.M4A },
            { "video/avi", FileExtention.AVI },
            { "video/asf", FileExtention.ASF },
            { "video/wmv", FileExtention.WMV },
            { "video/mpg", FileExtention.MPG },
            { "video/mp4", FileExtention.MP4 },
            { "video/flv", FileExtention.FLV },
            { "video/mov", FileExtention.MOV },
            { "video/quicktime", FileExtention.MOV },
            { "image/jpg", FileExtention.JPG },
            { "image/jpeg", FileExtention.JPEG },
            { "image/jpe", FileExtention.JPE },
            { "image/jfif", FileExtention.JFIF },
            { "image/bmp", FileExtention.BMP },
            { "image/png", FileExtention.PNG },
            { "image/tiff", FileExtention.TIFF },
            { "image/gif", FileExtention.GIF }
        };

        /// <summary>
        /// Each GetValid*Formats method formats the same array that its extension and byte checks
        /// use; this one yields ".PPTX".
        /// </summary>
        public static string GetValidPresentationFormats()
        {
            return GetFormatString(ValidPresentation);
        }

        public static string GetValidVideoFormats()
        {
            return GetFormatString(ValidVideos);
        }

        public static string GetValidAudioFormats()
        {
            return GetFormatString(ValidAudios);
        }

        public static string GetValidImageFormats()
        {
            return GetFormatString(ValidImages);
        }

        /// <summary>
        /// Prefixes each enum name with a dot and puts ", " between items, so ValidImages gives
        /// ".BMP, .JPEG, .JPG, .PNG, .GIF". An empty list gives an empty string, and i only marks
        /// the first item.
        /// </summary>
        private static string GetFormatString(IEnumerable<FileExtention> formats)
        {
            StringBuilder sb = new StringBuilder();
            int i = 0;
            foreach (FileExtention format in formats)
            {
                sb.Append(i == 0 ? string.Format(".{0}", format) : string.Format(", .{0}", format));
                i++;
            }

            return sb.ToString();
        }

        public static bool IsValidPresentationExtension(string ext)
        {
            return IsValidExtension(ext, ValidPresentation);
        }

        public static bool IsValidVideoExtension(string ext)
        {
            return IsValidExtension(ext, ValidVideos);
        }

        public static bool IsValidAudioExtension(string ext)
        {
            return IsValidExtension(ext, ValidAudios);
        }

        public static bool IsValidImageExtension(string ext)
        {
            return IsValidExtension(ext, ValidImages);
        }

        /// <summary>
        /// Compares case-insensitively against the enum names, so ext must come without its dot:
        /// "Png" passes for images, ".png" does not. A null ext throws NullReferenceException from
        /// ToLower.
        /// </summary>
        public static bool IsValidExtension(string ext, IEnumerable<FileExtention> validExts)
        {
            List<string> vs = validExts.Select(p => p.ToString().ToLower()).ToList();
            return vs.Contains(ext.ToLower());
        }

        /// <summary>
        /// Each byte-level check passes its Valid* array to IsValidFile(stream, types), so for
        /// presentations only the PPTX signature is tried, and XLSX or DOCX data with the same
        /// first 8 bytes also passes.
        /// </summary>
        public static bool IsValidPesentation(Stream stream)
        {
            return IsValidFile(stream, ValidPresentation);
        }

        public static bool IsValidVideo(Stream stream)
        {
            return IsValidFile(stream, ValidVideos);
        }

        public static bool IsValidAudio(Stream stream)
        {
            return IsValidFile(stream, ValidAudios);
        }

        public static bool IsValidImage(Stream stream)
        {
            return IsValidFile(stream, ValidImages);
        }

        /// <summary>
        /// Every requested type must be in AllFormats, otherwise a FormatException carries the type
        /// name; F4V, for one, has a signature in SetByteHeaders but is absent from AllFormats and
        /// so throws here.
        /// </summary>
        public static bool IsValidFile(Stream stream, FileExtention[] fileTypes)
        {
            foreach (FileExtention fileType in fileTypes)
            {
                if (Array.IndexOf(AllFormats, fileType) == -1)
                    throw new FormatException(fileType.ToString());
            }

            FileExtention valid = GetEnumExtension(stream, fileTypes);
            // GetEnumExtension returns only a member of fileTypes or NO, so this is true whenever
            // any requested type matches, and on no match only when fileTypes itself contains NO.
            return Array.IndexOf(fileTypes, valid) == -1 ? false : true;
        }

        public static FileExtention GetFileExtension(Stream stream)
        {
            return GetEnumExtension(stream, AllFormats);
        }

        /// <summary>
        /// Returns the first candidate whose signatures match the stream's start, or NO when none
        /// match or the stream is empty. Because IsValidFile(Stream) rewinds after each read, every
        /// candidate sees the same first bytes.
        /// </summary>
        private static FileExtention GetEnumExtension(Stream stream, IEnumerable<FileExtention> fileTypes)
        {
            foreach (FileExtention extension in fileTypes)
            {
                SetByteHeaders(extension);

                if (IsValidFile(stream))
                    return extension;
            }

            return FileExtention.NO;
        }

        /// <summary>
        /// Loads one type's signature list into _headers and wraps it in _definedHeaders. Some
        /// types have several alternatives, any one of which may match (AVI, MPG, MP4, MP3, TIFF).
        /// A type without a case, NO included, gets an empty list and so never matches.
        /// </summary>
        private static void SetByteHeaders(FileExtention extension)
        {
            switch (extension)
            {
                case FileExtention.MOV:
                    _headers = new[] { new byte[] { 0x00, 0x00, 0x00, 0x14, 0x66, 0x74, 0x79, 0x70, 0x71, 0x74, 0x20, 0x20 } };
                    break;
                case FileExtention.F4V:
                    _headers = new[] { new byte[] { 0x00, 0x00, 0x00, 0x1C, 0x66, 0x74, 0x79, 0x70 } };
                    break;
                case FileExtention.M4A:
                    _headers = new[] { new byte[] { 0x00, 0x00, 0x00, 0x20, 0x66, 0x74, 0x79, 0x70 } };
                    break;
                case FileExtention.AVI:
                    _headers = new[] 
                    {
                        new byte[] { 0x41, 0x56, 0x49, 0x20 }, 
                        new byte[] { 0x52, 0x49, 0x46, 0x46 }
                    };
                    break;
                case FileExtention.ASF:
                    // Written partly in decimal, these are the same 14 bytes as the WMV signature
                    // below (38 is 0x26, 178 is 0xB2, and so on), so the two types cannot be told
                    // apart by this check.
                    _headers = new[] { new byte[] { 0x30, 38, 178, 117, 142, 102, 207, 17, 166, 217, 0, 170, 0, 98 } };
                    break;
                case FileExtention.WMV:
                    _headers = new[] { new byte[] { 0x30, 0x26, 0xB2, 0x75, 0x8E, 0x66, 0xCF, 0x11, 0xA6, 0xD9, 0x00, 0xAA, 0x00, 0x62 } };
                    break;
                case FileExtention.MPG:
                    _headers = new[] 
                    {
                        new byte[] { 0x00, 0x00, 0x01, 179 }, 
                        new byte[] { 0x00, 0x00, 0x01, 186 }
                    };
                    break;
                case FileExtention.MP4:
                    // Three 8-byte alternatives that differ only in the fourth byte; the second
                    // equals F4V's signature and the third equals M4A's.
                    _headers = new[] 
                    {
                        new byte[] { 0x00, 0x00, 0x00, 0x18, 0x66, 0x74, 0x79, 0x70 },
                        new byte[] { 0x00, 0x00, 0x00, 0x1C, 0x66, 0x74, 0x79, 0x70 },
                        new byte[] { 0x00, 0x00, 0x00, 0x20, 0x66, 0x74, 0x79, 0x70 }
                    };
                    break;
                case FileExtention.MP3:
                    _headers = new[]
                    { 
                        new byte[] { 0x49, 0x44, 0x33 }, 
                        new byte[] { 0xFF, 0xFB }
                    };
                    break;
                case FileExtention.FLV:
                    _headers = new[] { new byte[] { 0x46, 0x4C, 0x56 } };
                    break;
                case FileExtention.JPG:
                    _headers = new[] { new byte[] { 0xFF, 0xD8 } };
                    break;
                case FileExtention.JPEG:
                    _headers = new[] { new byte[] { 0xFF, 0xD8 } };
                    break;
                case FileExtention.JPE:
                    _headers = new[] { new byte[] { 0xFF, 0xD8 } };
                    break;
                case FileExtention.JFIF:
                    _headers = new[] { new byte[] { 0xFF, 0xD8 } };
                    break;
                case FileExtention.JIF:
                    _headers = new[] { new byte[] { 0xFF, 0xD8 } };
                    break;
                case FileExtention.BMP:
                    _headers = new[] { new byte[] { 0x42, 0x4D } };
                    break;
                case FileExtention.PNG:
                    _headers = new[] { new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A } };
                    break;
                case FileExtention.TIFF:
                    _headers = new[] 
                    {
                        new byte[] { 0x49, 0x49, 0x2A, 0x00 },
                        new byte[] { 0x4D, 0x4D, 0x00, 0x2A } 
                    };
                    break;
                case FileExtention.GIF:
                    _headers = new[] { new byte[] { 0x47, 0x49, 0x46 } };
                    break;
                case FileExtention.XLSX:
                    _headers = new[] { new byte[] { 0x50, 0x4B, 0x03, 0x04, 0x14,  0x00, 0x06,  0x00 } };
                    break;
                case FileExtention.DOCX:
                    _headers = new[] { new byte[] { 0x50, 0x4B, 0x03, 0x04, 0x14, 0x00, 0x06, 0x00 } };
                    break;
                case FileExtention.XLS:
                    _headers = new[] { new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 } };
                    break;
                case FileExtention.DOC:
                    _headers = new[] { new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 } };
                    break;
                case FileExtention.PPTX:
                    _headers = new[] { new byte[] { 0x50, 0x4B, 0x03, 0x04, 0x14, 0x00, 0x06, 0x00 } };
                    break;
                default:
                    _headers = new byte[0][];
                    break;
            }

            _definedHeaders = new Dictionary<int, byte[][]>(2) { { 0, _headers } };
        }

        /// <summary>
        /// Reads from the stream's current position, then rewinds to 0, so callers must pass a
        /// seekable stream positioned at its start. The result is true if any current signature
        /// matches, and a zero-length stream returns false without reading.
        /// </summary>
        private static bool IsValidFile(Stream theStream)
        {
            if (theStream.Length > 0)
            {
                // Buffer length is the longest current signature but at least 8: 12 for MOV, 14
                // for ASF and WMV, 8 for the rest.
                var header = new byte[_definedHeaders[0].Select(p => p.Length).Concat(new[] { 8 }).Max()];
                theStream.Read(header, 0, header.Length);
                theStream.Seek(0, SeekOrigin.Begin);
                bool itisvalid = _definedHeaders[0].Count(p =>
                {
                    int i = 0;
                    // i advances with each signature byte, so Count equals the signature length
                    // only when every byte matches the buffer at the same index; PNG's 8 bytes,
                    // for example, must equal buffer bytes 0 to 7. The buffer is sized to the
                    // longest signature, so the length guard does not trip.
                    return p.Length > header.Length ? false : p.Count(b => b == header[i++]) == p.Length;
                }) > 0;

                return itisvalid;
            }

            return false;
        }

        /// <summary>
        /// The exact string must be a MediaContent key whose type is in
        /// ValidMediaContentPresentations; unknown strings return false, and a null string throws
        /// from the dictionary lookup.
        /// </summary>
        public static bool IsValidPresentationMediaContent(string content)
        {
            FileExtention extention;
            if (MediaContent.TryGetValue(content, out extention))
            {
                if (ValidMediaContentPresentations.Contains(extention))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// image/jpe, image/jfif and image/tiff are known keys, but their types are outside
        /// ValidMediaContentImages, so they return false.
        /// </summary>
        public static bool IsValidImageMediaContent(string content)
        {
            FileExtention extention;
            if (MediaContent.TryGetValue(content, out extention))
            {
                if (ValidMediaContentImages.Contains(extention))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Both audio/mp3 and audio/mpeg map to MP3 and pass.
        /// </summary>
        public static bool IsValidAudioMediaContent(string content)
        {
            FileExtention extention;
            if (MediaContent.TryGetValue(content, out extention))
            {
                if (ValidMediaContentAudios.Contains(extention))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// video/mp4, video/avi, video/wmv, video/mov and video/quicktime pass; video/f4v,
        /// video/m4a, video/asf, video/mpg and video/flv are mapped but rejected.
        /// </summary>
        public static bool IsValidVideoMediaContent(string content)
        {
            FileExtention extention;
            if (MediaContent.TryGetValue(content, out extention))
            {
                if (ValidMediaContentVideos.Contains(extention))
                    return true;
            }

            return false;
        }
    }
}
