/*
 * Declares ListUtils as an empty class with no members.
 */
namespace Galvetix.Base.Utils
{
    public class ListUtils
    {
    }
}
