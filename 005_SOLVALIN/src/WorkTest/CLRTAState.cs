/*
 * Change-tracking state coded explicitly 0 to 3, with New as the zero default.
 */
namespace SOLVALIN.WorkTest
{
    public enum CLRTAState
    {
        New = 0,
        Edited = 1,
        Deleted = 2,
        Unchanged = 3
    }
}
