namespace SOLVALIN.MediaWork
{
    /// <summary>
    /// Media type codes as stored in PartsMedia.MediaType.
    /// </summary>
    public static class MediaType
    {
        public const string Image = "i";
        public const string Audio = "a";
        public const string Video = "v";
    }
}
