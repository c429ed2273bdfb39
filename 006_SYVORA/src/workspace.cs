/*
 * Stores an XML string in workxml against optional user and part IDs, with a link to the
 * PriemonePart.
 */
namespace SYVORA
{
    using System;
    
    public partial class workspace
    {
        public int ID { get; set; }
        public Nullable<int> user_ID { get; set; }
        public Nullable<int> part_ID { get; set; }
        public string workxml { get; set; }
    
        public virtual PriemonePart PriemonePart { get; set; }
    }
}
