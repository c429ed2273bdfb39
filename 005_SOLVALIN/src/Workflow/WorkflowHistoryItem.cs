/*
 * Plain data record for one workflow history entry: when it happened, who acted, the role handoff
 * with its approval or return label, a comment, and the owner-role states before and after.
 */
using System;

namespace SOLVALIN.Workflow
{
    public class WorkflowHistoryItem : IWorkflowItem
    {
        public int Id { get; set; }
        public DateTime DateAndTime { get; set; }

        public string UserFullName { get; set; }

        public string FromRole { get; set; }
        public string ToRole { get; set; }
        public string ApprovedOrReturned { get; set; }

        public string Comment { get; set; }

        public OwnerRolesEnum CurrentOwnerRoleState { get; set; }
        public OwnerRolesEnum PreviousOwnerRoleState { get; set; }
    }
}
