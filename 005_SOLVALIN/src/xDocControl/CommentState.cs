/*
 * Edit state of a comment coded 0 to 3, with New as the zero default.
 */
namespace SOLVALIN.xDocControl
{
    public enum CommentState
    {
        New = 0,
        Edited = 1,
        Deleted = 2,
        Unchanged = 3
    }
}
