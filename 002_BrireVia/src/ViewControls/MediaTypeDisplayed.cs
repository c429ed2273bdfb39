namespace BrireVia.ViewControls
{
    /// <summary>
    /// The media list shown in the media gallery (WorkMediasControl): none yet, images, audio or video.
    /// </summary>
    public enum MediaTypeDisplayed
    {
        Undefined,
        Images,
        Audio,
        Video
    }
}
