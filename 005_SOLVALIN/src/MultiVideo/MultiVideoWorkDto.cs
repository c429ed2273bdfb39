using System;

namespace SOLVALIN.MultiVideo
{
    /// <summary>
    /// An opened multi-video part: its id, code, title, local work folder and work tree.
    /// </summary>
    public class MultiVideoWorkDto
    {
        public int PartId { get; set; }
        public Guid Guid { get; set; }
        public string Title { get; set; }
        public string Path { get; set; }
        public MultiVideoWorkCollection Data { get; set; }
    }
}
