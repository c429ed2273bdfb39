/*
 * Enumerates tracked tag kinds, each with an explicit numeric value.
 */
namespace Galvetix.Telerik.Extensions.DataObjects
{
    public enum TagsTrackingTypeEnum
    {
        HyperlingExt = 10,
        HyperlingInt = 20,
        Keyword = 30,
        Footnote = 50,
        /// <summary>
        /// Numerically between Keyword and Footnote, though declared last.
        /// </summary>
        Bookmark = 40
    }
}
