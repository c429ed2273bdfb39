/*
 * Gives generic data access: a queryable over every entity of a class type, and a lookup of one
 * entity by integer id.
 */
using System.Linq;

namespace Galvetix.Base.Context
{
    public interface IDbContextExtension
    {
        IQueryable<T> All<T>() where T : class;
        T Get<T>(int id) where T : class;
    }
}
