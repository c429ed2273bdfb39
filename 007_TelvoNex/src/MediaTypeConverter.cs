/*
 * Maps MetaImageType and ViewMediaDataType values to the one-letter codes "a", "v", "i", "p" and
 * "m", and maps those codes back to the enums. Both enums share "a", "v" and "i", while "p" and
 * "m" exist only for MetaImageType. The five named MetaImageType values round-trip unchanged
 * through the string form. The same "i" and "a" codes are what ImgHelper compares against.
 */
using System;
using SOLVALIN.MediaWork;

namespace TelvoNex
{
    /// <summary>
    /// Media type converter
    /// </summary>
    public static class MediaTypeConverter
    {
        /// <summary>
        /// A MetaImageType value outside the five named cases maps to null.
        /// </summary>
        public static string ToMetaImageTypeString(this MetaImageType type)
        {
            switch (type)
            {
                case MetaImageType.Audio:
                    return "a";
                case MetaImageType.Video:
                    return "v";
                case MetaImageType.Image:
                    return "i";
                case MetaImageType.Presentation:
                    return "p";
                case MetaImageType.Other:
                    return "m";
                default:
                    return null;
            }
        }
        /// <summary>
        /// ViewMediaDataType maps to the three shared codes only; any other value gives null.
        /// </summary>
        public static string ToMetaImageTypeString(this ViewMediaDataType type)
        {
            switch (type)
            {
                case ViewMediaDataType.Audio:
                    return "a";
                case ViewMediaDataType.Video:
                    return "v";
                case ViewMediaDataType.Image:
                    return "i";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Unknown codes, including null, fall back to Other instead of failing, so "m" and
        /// bad input map alike.
        /// </summary>
        public static MetaImageType ToMetaImageTypeEnum(string type)
        {
            switch (type)
            {
                case "a":
                    return MetaImageType.Audio;
                case "v":
                    return MetaImageType.Video;
                case "i":
                    return MetaImageType.Image;
                case "p":
                    return MetaImageType.Presentation;
                case "m":
                    return MetaImageType.Other;
                default:
                    return MetaImageType.Other;
            }
        }

        /// <summary>
        /// Unlike ToMetaImageTypeEnum, this conversion is strict: "p", "m", null and any other code
        /// throw instead of falling back.
        /// </summary>
        public static ViewMediaDataType ToViewMediaDataTypeEnum(string type)
        {
            switch (type)
            {
                case "a":
                    return ViewMediaDataType.Audio;
                case "v":
                    return ViewMediaDataType.Video;
                case "i":
                    return ViewMediaDataType.Image;
                default:
                    throw new Exception(string.Format("Type [{0}] cann not be converted", type));
            }
        }

    }
}
