/*
 * File extensions numbered from 0 in declaration order: F4V is the default value 0, and NO comes
 * last at 24.
 */
namespace Galvetix.Base.Validation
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
        MOV,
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
