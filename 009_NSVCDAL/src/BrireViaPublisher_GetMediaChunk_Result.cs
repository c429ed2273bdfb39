/*
 * Row type of the chunk procedure: one byte array per row.
 */
namespace NSVCDAL {
    public class BrireViaPublisher_GetMediaChunk_Result {
        public byte[] ChunkData { get; set; }
    }
}
