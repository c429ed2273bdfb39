/*
 * Declares ITaskWork as an empty class, which SimpleTask derives from.
 */
using System.Data.Entity;
using System.Data.Entity.Validation;

namespace SOLVALIN
{
    public class ITaskWork
    {
    }
}
