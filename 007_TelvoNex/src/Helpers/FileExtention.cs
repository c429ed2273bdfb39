/*
 * Enumerates video, audio, image and office file types by extension name, plus a final NO member.
 */
namespace TelvoNex.Helpers
{
    public enum FileExtention
    {
        F4V,
        M4A,
        AVI,
        ASF,
        WMV,
        MPG,
        MP4,
        MP3,
        FLV,
        JPG,
        JPEG,
        JPE,
        JFIF,
        JIF,
        BMP,
        PNG,
        TIFF,
        GIF,
        XLSX,
        DOCX,
        PPTX,
        XLS,
        DOC,
        NO
    }
}
