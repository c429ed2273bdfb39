/*
 * Records one workflow action on a PriemonePart by a User, with InRole and ToRole strings, two
 * OwnerRole references, a comment, a timestamp and an approval flag.
 */
namespace SYVORA
{
    using System;
    
    public partial class WorkflowHistory
    {
        public int ID { get; set; }
        public int PartID { get; set; }
        public int UserID { get; set; }
        public string InRole { get; set; }
        public string ToRole { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// This is not nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public System.DateTime ActionDateTime { get; set; }
        public bool Approve { get; set; }
    
        public virtual OwnerRole OwnerRole { get; set; }
        public virtual OwnerRole OwnerRole1 { get; set; }
        public virtual PriemonePart PriemonePart { get; set; }
        public virtual User User { get; set; }
    }
}
