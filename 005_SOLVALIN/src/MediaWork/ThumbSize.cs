namespace SOLVALIN.MediaWork
{
    /// <summary>
    /// Pixel-like edge lengths for thumbnails; callers refer to these constants rather than literal
    /// numbers.
    /// </summary>
    public class ThumbSize
    {
        /// <summary>
        /// Thumb size Small - 120
        /// </summary>
        public const int ThumbSizeSmall = 120;
        /// <summary>
        /// Thumb size Medium - 180
        /// </summary>
        public const int ThumbSizeMedium = 180;
        /// <summary>
        /// Thumb size Large - 240
        /// </summary>
        public const int ThumbSizeLarge = 240;
    }
}
