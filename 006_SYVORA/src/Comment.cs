/*
 * A comment row of a part (PartID), with its author given by UserID and the virtual User
 * navigation, which Entity Framework can load lazily. ParentID, PMResolved and Date are nullable,
 * so any of them may be absent. CommentStart, CommentEnd and CommentedText are stored alongside
 * the comment's own Text.
 */
namespace SYVORA
{
    using System;
    
    public class Comment
    {
        public long ID { get; set; }
        public int UserID { get; set; }
        public string UserRoleCode { get; set; }
        public string UserRoleName { get; set; }
        public string Text { get; set; }
        public string CommentedText { get; set; }
        public int CommentStart { get; set; }
        public int CommentEnd { get; set; }
        public int CommentIndex { get; set; }
        public Nullable<long> ParentID { get; set; }
        public bool NeedPMAdvice { get; set; }
        public Nullable<bool> PMResolved { get; set; }
        public string BookMarkID { get; set; }
        public string Guid { get; set; }
        public string ParentGuid { get; set; }
        public int PartID { get; set; }
        public Nullable<System.DateTime> Date { get; set; }
        public bool IsDeleted { get; set; }
    
        public virtual User User { get; set; }
    }
}
