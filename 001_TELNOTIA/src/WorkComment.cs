/*
 * A plain data holder for one comment on a work part. It has no behaviour. Comments can form
 * threads through ParentID or ParentGuid. CommentStart and CommentEnd hold int positions, and
 * nothing here checks that start comes before end.
 */
namespace TELNOTIA
{
    using System;
    
    public class WorkComment
    {
        public int ID { get; set; }
        public long CID { get; set; }
        public int UserID { get; set; }
        public string UserRoleCode { get; set; }
        public string UserRoleName { get; set; }
        public string Text { get; set; }
        public string CommentedText { get; set; }
        public int CommentStart { get; set; }
        public int CommentEnd { get; set; }
        public int CommentIndex { get; set; }
        /// <summary>
        /// ParentID is a long, the same type as CID and not as ID, and it is null when there is no
        /// parent.
        /// </summary>
        public Nullable<long> ParentID { get; set; }
        public bool NeedPMAdvice { get; set; }
        public Nullable<bool> PMResolved { get; set; }
        public string BookMarkID { get; set; }
        public short State { get; set; }
        public int PartID { get; set; }
        public string Guid { get; set; }
        public string ParentGuid { get; set; }
    }
}
