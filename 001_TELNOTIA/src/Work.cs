/*
 * A plain data holder for one work item. It has no methods, and it does not check any of its
 * values. Its fields cover ID numbers, titles, roles, dates, progress figures and local file
 * paths. The int IDs, the PartID and TypeID links and the Overtimed flag always have a value, and
 * every other value-type field is nullable. String fields may be null.
 */
namespace TELNOTIA
{
    using System;
    
    public class Work
    {
        public int ID { get; set; }
        public int PartID { get; set; }
        public int TypeID { get; set; }
        public string part_title { get; set; }
        /// <summary>
        /// These three nullable dates are null when no date has been set.
        /// </summary>
        public Nullable<System.DateTime> start_date { get; set; }
        public bool Overtimed { get; set; }
        public Nullable<int> apimtisNuo { get; set; }
        public Nullable<int> apimtisIki { get; set; }
        public Nullable<int> ActualAmount { get; set; }
        public Nullable<int> Progress { get; set; }
        public string CurrentOwnerRole { get; set; }
        public string PreviousOwnerRole { get; set; }
        public string projectTitle { get; set; }
        public Nullable<System.DateTime> plan_finish_date { get; set; }
        public Nullable<System.DateTime> finish_date { get; set; }
        public string AmountTitle { get; set; }
        public string State { get; set; }
        /// <summary>
        /// LocalFilePath, MetaFilePath and MediaFilePath are strings only, and nothing here checks
        /// whether the files exist.
        /// </summary>
        public string LocalFilePath { get; set; }
        public Nullable<int> Version { get; set; }
        public string FileGuid { get; set; }
        public string TreeNodeName { get; set; }
        public string ImpTitle { get; set; }
        public string AuthorName { get; set; }
        public string GroupTitle { get; set; }
        public string MetaFilePath { get; set; }
        public Nullable<int> UserId { get; set; }
        public string MediaFilePath { get; set; }
    }
}
