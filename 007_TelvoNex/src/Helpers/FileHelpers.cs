/*
 * Decides whether a file is an allowed image, video or audio type, either by its extension name or
 * by its first bytes, and GetFormatString turns a list of allowed types into display text. A
 * content check goes through IsValidFile(stream, types), which first requires every type to be in
 * AllFormats. GetEnumExtension then tries each type in order: SetByteHeaders loads that type's
 * byte signatures into the shared static fields, and the private IsValidFile(stream) compares the
 * stream's first 16 bytes against them. SetByteHeaders must run before each comparison, because
 * the comparison reads whatever was stored last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace TelvoNex.Helpers
{
    public static class FileHelpers
    {
        #region Fields

        /// <summary>
        /// Signatures for the type last passed to SetByteHeaders. They are shared by all calls and
        /// replaced before each candidate is compared.
        /// </summary>
        private static byte[][] _headers = {};
        #region validImages
        /// <summary>
        /// Each allow list holds enum members, and their names feed both the display strings and
        /// the extension checks.
        /// </summary>
        public static readonly FileExtention[] ValidImages = {
                                                                 FileExtention.BMP,
                                                                 FileExtention.JPEG,
                                                                 FileExtention.JPG,
                                                                 FileExtention.PNG,
                                                                 FileExtention.GIF
                                                             };
        /// <summary>
        /// Same as ValidImages without GIF.
        /// </summary>
        public static readonly FileExtention[] ValidImagesForRadDocument = {
                                                                               FileExtention.BMP,
                                                                               FileExtention.JPEG,
                                                                               FileExtention.JPG,
                                                                               FileExtention.PNG,
                                                                           };
        public static readonly FileExtention[]  ValidVideos = {
                                                                  FileExtention.MP4,
                                                                  FileExtention.AVI,
                                                                  FileExtention.WMV
                                                              };
        public static readonly FileExtention[]  ValidAudios = {
                                                                  FileExtention.MP3
                                                              };
        #endregion
        /// <summary>
        /// Only key 0 is ever written or read, and it holds the current _headers. Until the first
        /// SetByteHeaders call the dictionary is empty, so reading key 0 would throw
        /// KeyNotFoundException.
        /// </summary>
        private static Dictionary<int, byte[][]> _definedHeaders = new Dictionary<int, byte[][]>(2);

        /// <summary>
        /// Allow list for IsValidFile(stream, types). Any type not listed here throws
        /// FormatException, even one SetByteHeaders handles, such as F4V.
        /// </summary>
        public static readonly FileExtention[] AllFormats = {
                                                                 FileExtention.NO,
                                                                 FileExtention.M4A,
                                                                 FileExtention.AVI,
                                                                 FileExtention.ASF,
                                                                 FileExtention.WMV,
                                                                 FileExtention.MPG,
                                                                 FileExtention.MP4,
                                                                 FileExtention.MP3,
                                                                 FileExtention.FLV,
                                                                 FileExtention.JPG,
                                                                 FileExtention.JPEG,
                                                                 FileExtention.JPE,
                                                                 FileExtention.JFIF,
                                                                 FileExtention.JIF,
                                                                 FileExtention.BMP,
                                                                 FileExtention.PNG,
                                                                 FileExtention.TIFF,
                                                                 FileExtention.GIF,
                                                                 FileExtention.XLSX,
                                                                 FileExtention.DOCX,
                                                                 FileExtention.PPTX,
                                                                 FileExtention.XLS,
                                                                 FileExtention.DOC,
                                                             };
        #endregion Fields
       /// <summary>
        /// This function checks all Files in the  directory and compares the argument "fileName" Without the extension name
        /// and if one of the files has the same name then the full path of that file will be returned else
        /// it returns "" as string
        /// </summary>
        /// <param name="path">Path of the directory which should be checked</param>
        /// <param name="fileName">Name of the file without the extension</param>
        /// <returns>The full path of the found file or ""</returns>
        public static string FileInDirWithoutExt(string path , string fileName)
        {
            // Wildcard characters in fileName widen the match. With several matches, fi[0] is
            // whichever file the file system lists first, and a missing directory makes GetFiles
            // throw.
            var dir = new DirectoryInfo(path);
            var fi = dir.GetFiles($"{fileName}.*");
            if (fi.Length>0)
            {
                return fi[0].FullName;
            }
            return "";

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

        public static string GetValidImageForRadDocumentFormats()
        {
            return GetFormatString(ValidImagesForRadDocument);
        }

        /// <summary>
        /// Joins enum names with a leading dot and ", " between them, so ValidVideos gives ".MP4,
        /// .AVI, .WMV". An empty list gives an empty string.
        /// </summary>
        private static string GetFormatString(IEnumerable<FileExtention> formats)
        {
            var sb = new StringBuilder();
            var i = 0;
            foreach (var item in formats)
            {
                sb.Append(i == 0 ? $".{item}" : $", .{item}");
                i++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Example: for an AVI stream that does not match MP4, MP4 is tried first and fails, then
        /// AVI matches and the result is true.
        /// </summary>
        public static bool IsValidVideo(Stream stream)
        {
            return IsValidFile(stream, ValidVideos);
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

        public static bool IsValidImageForRadDocumentExtension(string ext)
        {
            return IsValidExtension(ext, ValidImagesForRadDocument);
        }

        public static bool IsValidExtension(string ext, IEnumerable<FileExtention> validExts)
        {
            // Both sides are lowercased, so "JPG" and "jpg" match. The text must not include the
            // dot, so ".jpg" fails, and a null ext throws NullReferenceException.
            var exts = validExts.Select(p => p.ToString().ToLower()).ToList();
            return exts.Contains(ext.ToLower());
        }

        public static bool IsValidAudio(Stream stream)
        {
            return IsValidFile(stream, ValidAudios);
        }

        public static bool IsValidImage(Stream stream)
        {
            return IsValidFile(stream, ValidImages);
        }

        public static bool IsValidImageForRadDocument(Stream stream)
        {
            return IsValidFile(stream, ValidImagesForRadDocument);
        }

        public static bool IsValidFile(Stream stream, FileExtention[] fileTypes)
        {
            // Rejects the whole call before the stream is read if any requested type is outside
            // AllFormats. The exception message is that type's name.
            foreach (var fileType in fileTypes)
            {
                if (Array.IndexOf(AllFormats, fileType) == -1)
                {
                    throw new FormatException(fileType.ToString());
                }
            }

            var extension = GetEnumExtension(stream, fileTypes);
            // GetEnumExtension returns either a member of fileTypes or NO, so this is true when
            // some signature matched, or when NO itself is in fileTypes.
            return Array.IndexOf(fileTypes, extension) != -1;
        }

        private static FileExtention GetEnumExtension(Stream stream, IEnumerable<FileExtention> fileTypes)
        {
            // Order decides ties: when types share a signature, such as JPG and JPEG or ASF and
            // WMV, whichever comes first in fileTypes is reported. Each attempt reloads the shared
            // signature fields before comparing.
            foreach (var extension in fileTypes)
            {
                SetByteHeaders(extension);
                if (IsValidFile(stream))
                {
                    return extension;
                }
            }
            return FileExtention.NO;
        }

        private static void SetByteHeaders(FileExtention extension)
        {
            // Each case lists one or more leading-byte signatures for a type, and matching any one
            // of them is enough. Types without a case, such as NO, leave _headers as the previous
            // call set it.
            switch (extension)
            {
                case FileExtention.F4V:
                    _headers = new[]{
                                        new byte[]{0, 0, 0, 28, 102, 116, 121, 112}
                                    };
                    break;
                case FileExtention.M4A:
                    _headers = new[]{
                                        new byte[]{0, 0, 0, 32, 102, 116, 121, 112}
                                    };
                    break;
                case FileExtention.AVI:
                    _headers = new[]{
                                        new byte[]{65, 86, 73, 32},
                                        new byte[]{82, 73, 70, 70}
                                    };
                    break;
                case FileExtention.ASF:
                    _headers = new[]{
                                        new byte[]{48, 38, 178, 117, 142, 102, 207, 17, 166, 217, 0, 170, 0, 98}
                                    };
                    break;
                case FileExtention.WMV:
                    _headers = new[]{
                                        new byte[]{48, 38, 178, 117, 142, 102, 207, 17, 166, 217, 0, 170, 0, 98}
                                    };
                    break;
                case FileExtention.MPG:
                    _headers = new[]{
                                        new byte[]{0, 0, 1, 179},
                                        new byte[]{0, 0, 1, 186}
                                    };
                    break;
                case FileExtention.MP4:
                    // Contains the same signatures as M4A and F4V, so a stream that matches those
                    // also matches MP4.
                    _headers = new[]{
                                        new byte[]{0, 0, 0, 24, 102, 116, 121, 112},
                                        new byte[]{0, 0, 0, 28, 102, 116, 121, 112},
                                        new byte[]{0, 0, 0, 32, 102, 116, 121, 112}
                                    };
                    break;
                case FileExtention.MP3:
                    _headers = new[]{
                                        new byte[]{73, 68, 51},
                                        new byte[]{255, 251}
                                    };
                    break;
                case FileExtention.FLV:
                    _headers = new[]{
                                        new byte[]{70, 76, 86}
                                    };
                    break;
                case FileExtention.JPG:
                    _headers = new[]{
                                        new byte[]{255, 216}
                                    };
                    break;
                case FileExtention.JPEG:
                    _headers = new[]{
                                        new byte[]{255, 216}
                                    };
                    break;
                case FileExtention.JPE:
                    _headers = new[]{
                                        new byte[]{255, 216}
                                    };
                    break;
                case FileExtention.JFIF:
                    _headers = new[]{
                                        new byte[]{255, 216}
                                    };
                    break;
                case FileExtention.JIF:
                    _headers = new[]{
                                        new byte[]{255, 216}
                                    };
                    break;
                case FileExtention.BMP:
                    _headers = new[]{
                                        new byte[]{66, 77}
                                    };
                    break;
                case FileExtention.PNG:
                    _headers = new[]{
                                        new byte[]{137, 80, 78, 71, 13, 10, 26, 10}
                                    };
                    break;
                case FileExtention.TIFF:
                    _headers = new[]{
                                        new byte[]{73, 73, 42, 0},
                                        new byte[]{77, 77, 0, 42}
                                    };
                    break;
                case FileExtention.GIF:
                    _headers = new[]{
                                        new byte[]{71, 73, 70}
                                    };
                    break;
                case FileExtention.XLSX:
                    // XLSX and DOCX share one signature, as do XLS and DOC, so content alone
                    // cannot tell them apart.
                    _headers = new[]{
                                        new byte[]{80, 75, 3, 4, 20, 0, 6, 0}
                                    };
                    break;
                case FileExtention.DOCX:
                    _headers = new[]{
                                        new byte[]{80, 75, 3, 4, 20, 0, 6, 0}
                                    };
                    break;
                case FileExtention.XLS:
                    _headers = new[]{
                                        new byte[]{208, 207, 17, 224, 161, 177, 26, 225}
                                    };
                    break;
                case FileExtention.DOC:
                    _headers = new[]{
                                        new byte[]{208, 207, 17, 224, 161, 177, 26, 225}
                                    };
                    break;

            }

            // Rebuilds the dictionary every time, with the new list under key 0, the only key
            // IsValidFile(stream) reads.
            _definedHeaders = new Dictionary<int, byte[][]>(2)
                              {
                                  {0, _headers}
                              };
        }

        private static bool IsValidFile(Stream theStream)
        {
            // An empty stream is never valid. The read starts at the stream's current position, so
            // the first check needs the stream at its start. The Seek afterwards returns it to
            // position 0 for the next candidate and for the caller.
            if (theStream.Length > 0)
            {
                var header = new byte[16];
                // Read may fill fewer than 16 bytes. Unfilled slots stay 0 and still take part in
                // the comparison.
                theStream.Read(header, 0, header.Length);
                theStream.Seek(0, SeekOrigin.Begin);
                // Passes if any signature matches. For each signature, i advances with the bytes,
                // so p[k] is compared with header[k] and every byte must match; a two-byte
                // signature {a, b} needs header[0] == a and header[1] == b. Signatures longer than
                // 16 bytes are skipped.
                var isValid = _definedHeaders[0].Count(p =>
                {
                    var i = 0;
                    return p.Length <= header.Length && p.Count(b => b == header[i++]) == p.Length;
                }) > 0;
                return isValid;
            }
            return false;
        }
    }
}
