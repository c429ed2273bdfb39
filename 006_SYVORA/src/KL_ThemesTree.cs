/*
 * Describes one node in a tree of themes, tied upward through the nullable Parent_ID and holding
 * its own Priemone_tree collection.
 */
namespace SYVORA
{
    using System;
    using System.Collections.Generic;
    
    public class KL_ThemesTree
    {
        public KL_ThemesTree()
        {
            // Starts empty, so the collection can be used at once.
            this.Priemone_tree = new HashSet<Priemone_tree>();
        }
    
        public int ID { get; set; }
        public Nullable<int> Parent_ID { get; set; }
        public Nullable<int> Sort_Code { get; set; }
        public string Nr { get; set; }
        public string Title { get; set; }
    
        public virtual ICollection<Priemone_tree> Priemone_tree { get; set; }
    }
}
