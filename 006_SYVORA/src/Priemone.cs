/*
 * Represents one Priemone record: a title, dates, a set of nullable numeric settings, display
 * strings and flags. It also holds references to its language, group and topic tree, and
 * collections of trees, parts and Redactions. The constructor gives each collection an empty
 * HashSet, so items can be added right after construction without a null check. Scalar ID
 * properties and navigation references are separate properties, and setting one here does not
 * change the other.
 */
namespace SYVORA
{
    using System;
    using System.Collections.Generic;
    
    public class Priemone
    {
        public Priemone()
        {
            this.Priemone_tree = new HashSet<Priemone_tree>();
            this.PriemoneParts = new HashSet<PriemonePart>();
            this.Redactions = new HashSet<Redaction>();
        }
    
        public int id { get; set; }
        public string Title { get; set; }
        public bool Multi_authors { get; set; }
        public int redaktor_ID { get; set; }
        public int Language_ID { get; set; }
        /// <summary>
        /// finished and finish_date are set independently, and nothing in this class keeps them
        /// consistent, so finish_date can be null while finished is true.
        /// </summary>
        public bool finished { get; set; }
        public Nullable<System.DateTime> finish_date { get; set; }
        /// <summary>
        /// start_date cannot be null, so a new instance holds DateTime.MinValue until it is
        /// assigned.
        /// </summary>
        public System.DateTime start_date { get; set; }
        public string description { get; set; }
        public Nullable<System.DateTime> plan_finish_date { get; set; }
        public Nullable<int> projectID { get; set; }
        public Nullable<int> grupeID { get; set; }
        public Nullable<int> tipasID { get; set; }
        public Nullable<int> apimtysTipasID { get; set; }
        /// <summary>
        /// Each Nuo/Iki value is a separate nullable int, and this class applies no ordering
        /// between them.
        /// </summary>
        public Nullable<int> apimtysNuo { get; set; }
        public Nullable<int> apimtysIki { get; set; }
        public Nullable<int> lenteliuNuo { get; set; }
        public Nullable<int> LenteliuIki { get; set; }
        public Nullable<int> pavNuo { get; set; }
        public Nullable<int> pavIki { get; set; }
        public Nullable<int> videoNuo { get; set; }
        public Nullable<int> videoIki { get; set; }
        public Nullable<int> audioNuo { get; set; }
        public Nullable<int> audioIki { get; set; }
        public Nullable<int> templateFileID { get; set; }
        public string pav_lentele { get; set; }
        public string pav_paveikslai { get; set; }
        public string pav_video { get; set; }
        public string pav_audio { get; set; }
        public Nullable<int> numeravimasID { get; set; }
        public Nullable<int> nr { get; set; }
        public Nullable<int> eigaID { get; set; }
        public bool IsDeleted { get; set; }
        public Nullable<int> TopicTreeID { get; set; }
    
        public virtual KL_Languages KL_Languages { get; set; }
        public virtual ICollection<Priemone_tree> Priemone_tree { get; set; }
        public virtual ICollection<PriemonePart> PriemoneParts { get; set; }
        public virtual PriemoneGroup PriemoneGroup { get; set; }
        public virtual TopicTree TopicTree { get; set; }
        public virtual ICollection<Redaction> Redactions { get; set; }
    }
}
