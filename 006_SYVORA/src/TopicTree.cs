/*
 * Holds one topic: its title, number, string GuidID, optional ParentID and AuthorID, two flags,
 * and links to Priemone and PriemonePart sets and to other TopicTree instances through TopicTree1
 * and TopicTree2.
 */
namespace SYVORA
{
    using System;
    using System.Collections.Generic;
    
    public partial class TopicTree
    {
        public TopicTree()
        {
            // The three collections start as empty HashSets, so a new instance accepts adds
            // without a null check; a setter can still replace any of them.
            this.Priemones = new HashSet<Priemone>();
            this.PriemoneParts = new HashSet<PriemonePart>();
            this.TopicTree1 = new HashSet<TopicTree>();
        }
    
        public int ID { get; set; }
        public string TopicTitle { get; set; }
        public string TopicNumber { get; set; }
        public string GuidID { get; set; }
        public Nullable<int> ParentID { get; set; }
        public Nullable<int> AuthorID { get; set; }
        public bool IsAuthorTopic { get; set; }
        public bool IsPmTopic { get; set; }
    
        public virtual ICollection<Priemone> Priemones { get; set; }
        public virtual ICollection<PriemonePart> PriemoneParts { get; set; }
        public virtual ICollection<TopicTree> TopicTree1 { get; set; }
        public virtual TopicTree TopicTree2 { get; set; }
    }
}
