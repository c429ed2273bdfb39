/*
 * Describes a role keyed by a string Code, with two titles, and links it to two separate sets of
 * WorkflowHistory records.
 */
namespace SYVORA
{
    using System.Collections.Generic;
    
    public class OwnerRole
    {
        /// <summary>
        /// Both collections start empty, so callers can add to them without a null check.
        /// </summary>
        public OwnerRole()
        {
            this.WorkflowHistories = new HashSet<WorkflowHistory>();
            this.WorkflowHistories1 = new HashSet<WorkflowHistory>();
        }
    
        public string Code { get; set; }
        public string TitleEN { get; set; }
        public string TitleLT { get; set; }
    
        public virtual ICollection<WorkflowHistory> WorkflowHistories { get; set; }
        public virtual ICollection<WorkflowHistory> WorkflowHistories1 { get; set; }
    }
}
