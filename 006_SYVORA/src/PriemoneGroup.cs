/*
 * Groups Priemone records under a title, with a required projectID and type_id and an optional nr.
 * The constructor starts Priemones as an empty set.
 */
namespace SYVORA
{
    using System;
    using System.Collections.Generic;
    
    public class PriemoneGroup
    {
        public PriemoneGroup()
        {
            this.Priemones = new HashSet<Priemone>();
        }
    
        public int id { get; set; }
        public string Title { get; set; }
        public int projectID { get; set; }
        public int type_id { get; set; }
        public Nullable<int> nr { get; set; }
        public bool IsDeleted { get; set; }
    
        public virtual ICollection<Priemone> Priemones { get; set; }
        public virtual Project Project { get; set; }
    }
}
