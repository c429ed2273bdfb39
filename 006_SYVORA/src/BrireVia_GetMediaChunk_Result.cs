/*
 * Carries one media chunk result: the file name, one byte slice and a total size that may be null.
 */
namespace SYVORA
{
    using System;
    
    public class BrireVia_GetMediaChunk_Result
    {
        public int ID { get; set; }
        public string FileName { get; set; }
        public byte[] ChunkData { get; set; }
        public Nullable<long> TotalSize { get; set; }
    }
}
