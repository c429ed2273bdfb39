/*
 * Pairs a media ID and type with two size values, Size and TSize, either of which may be null.
 */
namespace SYVORA
{
    using System;
    
    public class MediaFilesSize
    {
        public int ID { get; set; }
        public Nullable<long> Size { get; set; }
        public Nullable<long> TSize { get; set; }
        public string MediaType { get; set; }
    }
}
