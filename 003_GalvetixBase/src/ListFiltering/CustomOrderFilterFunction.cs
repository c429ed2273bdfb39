/*
 * Applies one ordering condition to a query and returns the result; first is a flag the caller
 * passes in.
 */
using System.Linq;

namespace Galvetix.Base.ListFiltering
{
    public delegate IQueryable<T> CustomOrderFilterFunction<T>(IQueryable<T> query, OrderCondition condition, bool first);
}
