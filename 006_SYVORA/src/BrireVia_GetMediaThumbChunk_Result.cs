/*
 * Same shape as the media chunk result, used for thumbnail reads: a name, one byte slice and a
 * nullable total.
 */
namespace SYVORA
{
    using System;
    
    public class BrireVia_GetMediaThumbChunk_Result
    {
        public int ID { get; set; }
        public string FileName { get; set; }
        public byte[] ChunkData { get; set; }
        public Nullable<long> TotalSize { get; set; }
    }
}
