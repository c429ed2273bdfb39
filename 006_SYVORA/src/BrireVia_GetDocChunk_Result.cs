/*
 * Holds one row of a chunked document read: the identifying fields, one slice of bytes in
 * ChunkData, and a nullable total size.
 */
namespace SYVORA
{
    using System;
    
    public class BrireVia_GetDocChunk_Result
    {
        public int ID { get; set; }
        public int PartID { get; set; }
        public int Version { get; set; }
        public System.Guid GUID { get; set; }
        public byte[] ChunkData { get; set; }
        public Nullable<long> TotalSize { get; set; }
    }
}
