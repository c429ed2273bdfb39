/*
 * A part's stored document, numbered by Version, with its bytes in FileContent, a second byte
 * array TmpData and a TrackChanges flag.
 */
namespace SYVORA
{
    using System;
    
    public class DocFile
    {
        public int ID { get; set; }
        public int PartID { get; set; }
        public System.Guid GUID { get; set; }
        public int Version { get; set; }
        public System.DateTime Date { get; set; }
        public int UserId { get; set; }
        public byte[] FileContent { get; set; }
        public byte[] TmpData { get; set; }
        public bool TrackChanges { get; set; }
    }
}
