/*
 * Contract for an item with an Id that records its current and previous owner role.
 */
namespace SOLVALIN.Workflow
{
    public interface IWorkflowItem
    {
        int Id { get; set; }
        OwnerRolesEnum CurrentOwnerRoleState { get; set; }
        OwnerRolesEnum PreviousOwnerRoleState { get; set; } 
    }
}
