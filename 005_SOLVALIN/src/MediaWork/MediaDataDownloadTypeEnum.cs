/*
 * Which versions of media data a download fetches; ThumbnailOnly is zero, so it is the default.
 */
namespace SOLVALIN.MediaWork
{
    public enum MediaDataDownloadTypeEnum
    {
        ThumbnailOnly,
        FullOnly,
        ThumbAndFull,
        ForPreview,
        ForDocument
    }
}
