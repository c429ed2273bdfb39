namespace Galvetix.Telerik.Extensions.DataObjects
{
    public enum TagsTrackingTypeEnum
    {
        HyperlingExt = 10,
        HyperlingInt = 20,
        Keyword = 30,
        /// <summary>
        /// Shares 30 with Keyword, so parsing or ToString of 30 cannot tell them apart.
        /// </summary>
        Footnote = 30,
        Bookmark = 40
    }
}
