/*
 * Media kinds used for display; Image is zero, so it is the default value.
 */
namespace SOLVALIN.MediaWork
{
    public enum ViewMediaDataType
    {
        Image,
        Audio,
        Video,
        Misc
    }
}
