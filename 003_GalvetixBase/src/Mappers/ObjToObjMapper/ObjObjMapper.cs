/*
 * Holds the registered copy rules for each ordered pair of types and runs them on request.
 * CreateMap builds one MapConfigurator and stores its two rule lists under the names for both
 * directions, plus one ValidationMapper per direction over the configurator's link dictionaries.
 * Map looks up the list by name and hands it to Populator. Because the stored lists are the
 * configurator's own objects, rules added after CreateMap returns are used as well.
 */
using System;
using System.Collections.Generic;

namespace Galvetix.Base.Mappers.ObjToObjMapper
{
    public class ObjObjMapper : IMapper
    {
        /// <summary>
        /// Each value is a List&lt;ISinglePropertyMap&lt;TDest, TSource&gt;&gt; stored as object
        /// and cast back in Map.
        /// </summary>
        private readonly Dictionary<string, object> _mapConfigs = new Dictionary<string, object>();
        private readonly Dictionary<string, object> _propertyMaps = new Dictionary<string, object>();

        public TDestination Map<TSource, TDestination>(TSource source) where TDestination : new()
        {
            var name = GetName<TSource, TDestination>();
            if (_mapConfigs.ContainsKey(name))
            {
                return Populator.Get(source, (List<ISinglePropertyMap<TDestination, TSource>>)_mapConfigs[name]);
            }
            else throw new Exception("No mapper found for: " + name);
        }

        /// <summary>
        /// Fills an existing destination in place and returns it, which lets sub-map rules reuse
        /// the object a property already holds.
        /// </summary>
        public TDestination Map<TSource, TDestination>(TSource source, TDestination destination)
        {
            var name = GetName<TSource, TDestination>();
            if (_mapConfigs.ContainsKey(name))
            {
                return Populator.Get(source, (List<ISinglePropertyMap<TDestination, TSource>>)_mapConfigs[name], destination);
            }
            else throw new Exception("No mapper found for: " + name);
        }

        public TDestination Flat<TSource, TDestination>(TSource source) where TDestination : new()
        {
            throw new NotImplementedException();
        }

        public TDestination Flat<TSource, TDestination>(TSource source, TDestination destination)
        {
            throw new NotImplementedException();
        }

        public TDestination Unflat<TSource, TDestination>(TSource source) where TDestination : new()
        {
            throw new NotImplementedException();
        }

        public TDestination Unflat<TSource, TDestination>(TSource source, TDestination destination)
        {
            throw new NotImplementedException();
        }

        public MapConfigurator<TLeft, TRight> CreateMap<TLeft, TRight>() where TLeft : new() where TRight : new()
        {
            var config = new MapConfigurator<TLeft, TRight> { Mapper = this };

            // The TLeft ==> TRight entry gets RightExps because those rules fill a TRight.
            // Dictionary.Add throws if the pair was already created in either direction, and also
            // for CreateMap<T, T>, where both names are equal.
            _mapConfigs.Add(GetName<TLeft, TRight>(), config.RightExps);
            _mapConfigs.Add(GetName<TRight, TLeft>(), config.LeftExps);

            _propertyMaps.Add(GetName<TLeft, TRight>(), new ValidationMapper<TLeft, TRight>(config.LeftPropMaps));
            _propertyMaps.Add(GetName<TRight, TLeft>(), new ValidationMapper<TRight, TLeft>(config.RightPropMaps));

            return config;
        }

        private string GetName<TSource, TDestination>()
        {
            // For example, source System.String and destination System.Int32 give "System.String
            // ==> System.Int32".
            return string.Format("{0} ==> {1}", typeof(TSource).FullName, typeof(TDestination).FullName);
        }

        public IValidationMapper<TSource, TDestination> GetValidationMapper<TSource, TDestination>()
        {
            var name = GetName<TSource, TDestination>();
            if (!_propertyMaps.ContainsKey(name))
            {
                throw new Exception("No mapper found for: " + name);
            }
            return (IValidationMapper<TSource, TDestination>)_propertyMaps[name];
        }
    }
}
