/*
 * Applies one filter condition to a query and returns the resulting query.
 */
using System.Linq;

namespace Galvetix.Base.ListFiltering
{
    public delegate IQueryable<T> CustomFieldFilterFunction<T>(IQueryable<T> query, FilterCondition condition);
}
