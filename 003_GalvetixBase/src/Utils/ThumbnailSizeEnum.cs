namespace Galvetix.Base.Utils
{
    /// <summary>
    /// Размер эскиза
    /// </summary>
    public enum ThumbnailSizeEnum
    {
        /// <summary>
        /// Values are spaced by ten, leaving room between sizes.
        /// </summary>
        Small = 10,

        Medium = 20,

        Large = 30
    }
}
