/*
 * Roles that can own a workflow item; ProjectManager is zero and Unknown is five.
 */
namespace SOLVALIN.Workflow
{
    public enum OwnerRolesEnum
    {
        ProjectManager,
        Author,
        SubjectExpert,
        Editor,
        LanguageExpert,
        Unknown
    }
}
