/*
 * Tells which properties of the other type are linked to a given property, using the dictionary
 * MapConfigurator built for one direction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using Galvetix.Base.Utils;

namespace Galvetix.Base.Mappers.ObjToObjMapper
{
    public class ValidationMapper<TSource, TDestination> : IValidationMapper<TSource, TDestination>
    {
        private readonly Dictionary<string, Collection<string>> _maps = new Dictionary<string, Collection<string>>();

        public ValidationMapper(Dictionary<string, Collection<string>> maps)
        {
            // Keeps the configurator's dictionary itself in place of the empty one from the field
            // initializer, so links registered later are visible here.
            _maps = maps;
        }

        public Collection<string> GetMappedPropertiesNames(Expression<Func<TSource, object>> sourceProperty)
        {
            // The name comes from the same GetFullPropertyName call the configurator used to build
            // the keys, so both sides match.
            var propName = ExpressionExtractor.GetFullPropertyName(sourceProperty);
            return GetMappedPropertiesNames(propName);
        }

        public Collection<string> GetMappedPropertiesNames(string propertyName)
        {
            // A property with no recorded link throws rather than returning an empty collection.
            if (!_maps.ContainsKey(propertyName))
            {
                throw new Exception(string.Format("No propertie map found for: [{0}] in [{1}] mapper", propertyName, GetName()));
            }
            return _maps[propertyName];
        }

        private string GetName()
        {
            return string.Format("{0} ==> {1}", typeof(TSource).FullName, typeof(TDestination).FullName);
        }

        /// <summary>
        /// Returns the live dictionary, so any change the caller makes alters this mapper's links.
        /// </summary>
        public Dictionary<string, Collection<string>> GetMaps()
        {
            return _maps;
        }
    }
}
