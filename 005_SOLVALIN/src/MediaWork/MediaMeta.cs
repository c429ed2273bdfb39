namespace SOLVALIN.MediaWork
{
    /// <summary>
    /// The editable description of one stored media item. MediaType is the display name of the
    /// kind, Type the kind itself.
    /// </summary>
    public class MediaMeta
    {
        public int MediaId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string DocText { get; set; }
        public string FileName { get; set; }
        public byte[] ThumbData { get; set; }
        public string MediaType { get; set; }
        public MetaImageType Type { get; set; }
        public bool ShowInWebText { get; set; }
        public string MediaFileSizeDescription { get; set; }
    }
}
