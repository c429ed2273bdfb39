/*
 * One delegate builds a source query; the other turns a query of T into a query of T1.
 */
using System.Linq;

namespace Galvetix.Base.ListFiltering
{
    public delegate IQueryable<T> GetQueryFunction<out T>();

    public delegate IQueryable<T1> GetQueryFunction<T, T1>(IQueryable<T> qIn);
}
