/*
 * Stores one media file attached to a part: several byte-array forms of its content, descriptive
 * text, status flags, and links to the owning PriemonePart and to DocMedia entries. The
 * constructor starts DocMedias as an empty set.
 */
namespace SYVORA
{
    using System;
    using System.Collections.Generic;
    
    public class PartsMedia
    {
        public PartsMedia()
        {
            this.DocMedias = new HashSet<DocMedia>();
        }
    
        public int ID { get; set; }
        public int PartID { get; set; }
        public string FileName { get; set; }
        public string MediaType { get; set; }
        public bool IsDeleted { get; set; }
        public System.Guid GUID { get; set; }
        /// <summary>
        /// Each content array is set on its own and may be null.
        /// </summary>
        public byte[] FileContent { get; set; }
        public byte[] FileContentWeb { get; set; }
        public byte[] Thumbnail { get; set; }
        public byte[] ThumbnailMedium { get; set; }
        public byte[] ThumbnailLarge { get; set; }
        public byte[] TmpData { get; set; }
        public string MediaName { get; set; }
        public string MediaDescription { get; set; }
        public string MediaDocText { get; set; }
        public bool ShowInWebText { get; set; }
        /// <summary>
        /// IsConverted and IsConvertError are separate flags, and the class does not stop both from
        /// being true at once.
        /// </summary>
        public bool IsConverted { get; set; }
        public bool IsConvertError { get; set; }
        public byte[] FileContentWeb2 { get; set; }
    
        public virtual PriemonePart PriemonePart { get; set; }
        public virtual ICollection<DocMedia> DocMedias { get; set; }
    }
}
