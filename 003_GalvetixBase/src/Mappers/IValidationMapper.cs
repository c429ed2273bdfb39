/*
 * Reports the property names mapped from a source property, selected either by expression or by
 * name, and the full set of maps as a dictionary of name lists.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Galvetix.Base.Mappers
{
    public interface IValidationMapper<TSource, TDestination>
    {
        Collection<string> GetMappedPropertiesNames(Expression<System.Func<TSource, object>> sourceProperty);
        Collection<string> GetMappedPropertiesNames(string propertyName);
        Dictionary<string, Collection<string>> GetMaps();
    }
}
