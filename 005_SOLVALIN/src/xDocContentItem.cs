using System.Collections.Generic;

namespace SOLVALIN
{
    /// <summary>
    /// One entry of a part's table of contents, built from the topic tree.
    /// </summary>
    public class xDocContentItem
    {
        public int Id { get; set; }
        public string GuidId { get; set; }
        public string Title { get; set; }
        public string Number { get; set; }
        public int DepthLevel { get; set; }
        public List<xDocContentItem> ChildsList { get; set; }
    }
}
