/*
 * Holds one tracked tag: its tracking type, a guid, and the start and end tag strings.
 */
using System;

namespace Galvetix.Telerik.Extensions.DataObjects
{
    public class RadDocumentOpenTagsTrackingItemDto
    {
        /// <summary>
        /// The only constructor requires all four values; the setters still allow later changes.
        /// </summary>
        public RadDocumentOpenTagsTrackingItemDto(TagsTrackingTypeEnum type, string guid, string tagStart, string tagEnd)
        {
            this.TagType = type;
            this.Guid = guid;
            this.TagStart = tagStart;
            this.TagEnd = tagEnd;
        }
        public TagsTrackingTypeEnum TagType { get; set; }
        public string Guid { get; set; }
        public string TagStart { get; set; }
        public string TagEnd { get; set; }
    }
}
