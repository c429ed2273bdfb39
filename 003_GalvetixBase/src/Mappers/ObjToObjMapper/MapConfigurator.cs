/*
 * Collects the rules for copying between two types in both directions through fluent calls that
 * each return the same configurator. Rules that fill a TLeft from a TRight go into LeftExps, and
 * rules that fill a TRight from a TLeft go into RightExps; the mapper that created the
 * configurator runs these lists in the order the rules were added. LeftPropMaps and RightPropMaps
 * record which property names on the other type feed each property, and ValidationMapper reads
 * them. The sub-map methods read Mapper. So Mapper must be set, and the map for the nested pair
 * must already be created, before those methods are called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using Galvetix.Base.Mappers.CSharpRWSelector;
using Galvetix.Base.Utils;

namespace Galvetix.Base.Mappers.ObjToObjMapper
{
    public class MapConfigurator<TLeft, TRight> where TRight : new()
    {
        /// <summary>
        /// Rules that fill a TLeft from a TRight. ObjObjMapper keeps this same list object, so
        /// rules added after CreateMap returns still take part in mapping.
        /// </summary>
        private readonly List<ISinglePropertyMap<TLeft, TRight>> _leftExps = new List<ISinglePropertyMap<TLeft, TRight>>();
        /// <summary>
        /// Keyed by a TLeft property name; each entry lists the TRight property names linked to it.
        /// ObjObjMapper wraps this same dictionary in the TLeft-to-TRight ValidationMapper.
        /// </summary>
        private readonly Dictionary<string, Collection<string>> _leftPropMaps = new Dictionary<string, Collection<string>>();
        /// <summary>
        /// Mirror of the left list: rules that fill a TRight from a TLeft.
        /// </summary>
        private readonly List<ISinglePropertyMap<TRight, TLeft>> _rightExps = new List<ISinglePropertyMap<TRight, TLeft>>();
        /// <summary>
        /// Keyed by a TRight property name; each entry lists the linked TLeft property names.
        /// </summary>
        private readonly Dictionary<string, Collection<string>> _rightPropMaps = new Dictionary<string, Collection<string>>();
        /// <summary>
        /// Set by ObjObjMapper.CreateMap. Each sub-map rule captures the value this field holds at
        /// the moment the rule is added.
        /// </summary>
        private IMapper _mapper;
        public IMapper Mapper
        {
            get => _mapper;
            set => _mapper = value;
        }

        public List<ISinglePropertyMap<TLeft, TRight>> LeftExps => _leftExps;

        public List<ISinglePropertyMap<TRight, TLeft>> RightExps => _rightExps;

        public Dictionary<string, Collection<string>> RightPropMaps => _rightPropMaps;

        public Dictionary<string, Collection<string>> LeftPropMaps => _leftPropMaps;

        /// <summary>
        /// Adds one copy rule per direction for the same pair of properties. It also records the
        /// link both ways: the left name becomes a key in LeftPropMaps listing the right name, and
        /// the right name becomes a key in RightPropMaps listing the left name.
        /// </summary>
        public MapConfigurator<TLeft, TRight> BothWays<T>(Expression<Func<TLeft, T>> leftExp, Expression<Func<TRight, T>> rightExp)
        {
            LeftExps.Add(new SinglePropertyMap<TLeft, TRight, T>(leftExp, rightExp));
            RightExps.Add(new SinglePropertyMap<TRight, TLeft, T>(rightExp, leftExp));
            AddToPropertiesMaps(leftExp, rightExp, _leftPropMaps);
            AddToPropertiesMaps(rightExp, leftExp, _rightPropMaps);

            return this;
        }

        /// <summary>
        /// The first expression's name is the key and the second's name is appended to its list. A
        /// repeated key gains another entry, and the same name can appear twice because
        /// Collection&lt;string&gt; allows duplicates.
        /// </summary>
        private void AddToPropertiesMaps<TSrc, TDest, T, T2>(
            Expression<Func<TSrc, T>> leftExp, 
            Expression<Func<TDest, T2>> rightExp, 
            Dictionary<string, Collection<string>> propertiesMaps)
        {
            var destPropName = ExpressionExtractor.GetFullPropertyName(leftExp);
            var srcPropName = ExpressionExtractor.GetFullPropertyName(rightExp);

            if (propertiesMaps.ContainsKey(destPropName))
            {
                propertiesMaps[destPropName].Add(srcPropName);
            }
            else
            {
                propertiesMaps.Add(destPropName, new Collection<string> { srcPropName });
            }
        }

        public MapConfigurator<TLeft, TRight> ForLeft<T>(Expression<Func<TLeft, T>> dest, Expression<Func<TRight, T>> src)
        {
            LeftExps.Add(new SinglePropertyMap<TLeft, TRight, T>(dest, src));
            return this;
        }

        /// <summary>
        /// Each extra source expression only adds a name link under dest; the copying itself is
        /// still done by src alone. The links are recorded before the rule is added.
        /// </summary>
        public MapConfigurator<TLeft, TRight> ForLeft<T>(Expression<Func<TLeft, T>> dest, Expression<Func<TRight, T>> src, params Expression<Func<TRight, object>>[] srcPropertyMaps)
        {
            foreach (var map in srcPropertyMaps)
            {
                AddToPropertiesMaps(dest, map, _leftPropMaps);
            }
            return ForLeft(dest, src);
        }

        public MapConfigurator<TLeft, TRight> ForRight<T>(Expression<Func<TRight, T>> dest, Expression<Func<TLeft, T>> src)
        {
            RightExps.Add(new SinglePropertyMap<TRight, TLeft, T>(dest, src));
            return this;
        }

        public MapConfigurator<TLeft, TRight> ForRight<T>(Expression<Func<TRight, T>> dest, Expression<Func<TLeft, T>> src, params Expression<Func<TLeft, object>>[] srcPropertyMaps)
        {
            foreach (var map in srcPropertyMaps)
            {
                AddToPropertiesMaps(dest, map, _rightPropMaps);
            }
            return ForRight(dest, src);
        }

        /// <summary>
        /// Arbitrary code that runs as a rule in the fill-TLeft pass, at its position in LeftExps.
        /// This one-argument form ignores the source object.
        /// </summary>
        public MapConfigurator<TLeft, TRight> ForLeftAnyCode(Action<TLeft> action)
        {
            LeftExps.Add(new SingleActionPropertyMap<TLeft, TRight>((dest, src)=>action(dest)));
            return this;
        }

        public MapConfigurator<TLeft, TRight> ForLeftAnyCode(Action<TLeft, TRight> action)
        {
            LeftExps.Add(new SingleActionPropertyMap<TLeft, TRight>(action));
            return this;
        }

        public MapConfigurator<TLeft, TRight> ForRightAnyCode(Action<TRight, TLeft> action)
        {
            RightExps.Add(new SingleActionPropertyMap<TRight, TLeft>(action));
            return this;
        }

        public MapConfigurator<TLeft, TRight> ForRightAnyCode(Action<TRight> action)
        {
            RightExps.Add(new SingleActionPropertyMap<TRight, TLeft>((dest, src) => action(dest)));
            return this;
        }
        
        /// <summary>
        /// Fills a nested TLeft property by running the mapper's TS-to-TD map on the TRight value.
        /// The links go into RightPropMaps, keyed by the source path, together with the nested
        /// pair's links prefixed by both paths. GetValidationMapper&lt;TS, TD&gt; throws if no map
        /// for that pair has been created yet.
        /// </summary>
        public MapConfigurator<TLeft, TRight> ForLeftSubMap<TD, TS>(Expression<Func<TLeft, TD>> dest, Expression<Func<TRight, TS>> src)
        {
            LeftExps.Add(new SinglePropertySubMap<TLeft, TRight, TD, TS>(dest, src, Mapper));
            AddToPropertiesSubMaps(src, dest, _rightPropMaps);
            return this;
        }

        public MapConfigurator<TLeft, TRight> ForRightSubMap<TD, TS>(Expression<Func<TRight, TD>> dest, Expression<Func<TLeft, TS>> src)
        {
            RightExps.Add(new SinglePropertySubMap<TRight, TLeft, TD, TS>(dest, src, Mapper));
            AddToPropertiesSubMaps(src, dest, _leftPropMaps);
            return this;
        }

        /// <summary>
        /// Works like ForRightSubMap, except that the copied value comes from funcToGetVal rather
        /// than from src, and the rule acts only when mapCondition returns true.
        /// </summary>
        public MapConfigurator<TLeft, TRight> ForRightCondSubMap<TD, TS>(Expression<Func<TRight, TD>> dest, Expression<Func<TLeft, TS>> src, Func<TRight, TLeft, TS> funcToGetVal, Func<TRight, TLeft, bool> mapCondition) where TD : new()
        {
            RightExps.Add(new SingleConditionalFuncSubMap<TRight, TLeft, TD, TS>(dest, src, funcToGetVal, mapCondition, Mapper));
            AddToPropertiesSubMaps(src, dest, _leftPropMaps);
            return this;
        }

        public MapConfigurator<TLeft, TRight> ForLeftCondSubMap<TD, TS>(Expression<Func<TLeft, TD>> dest, Expression<Func<TRight, TS>> src, Func<TLeft, TRight, TS> funcToGetVal, Func<TLeft, TRight, bool> mapCondition) where TD : new()
        {
            LeftExps.Add(new SingleConditionalFuncSubMap<TLeft, TRight, TD, TS>(dest, src, funcToGetVal, mapCondition, Mapper));
            AddToPropertiesSubMaps(src, dest, _rightPropMaps);
            return this;
        }

        /// <summary>
        /// Records the top-level link, then copies every link of the nested pair's ValidationMapper
        /// under both paths. For example, key "Home" with value "Address" and a nested link "City"
        /// -&gt; ["Town"] adds "Home.City" -&gt; ["Address.Town"]. The nested links are read once
        /// here, so links added to the nested map later are not carried over.
        /// </summary>
        private void AddToPropertiesSubMaps<TSrc, TDest, T, T2>(
            Expression<Func<TSrc, T>> leftExp, 
            Expression<Func<TDest, T2>> rightExp, 
            Dictionary<string, Collection<string>> propertiesMaps)
        {
            var destPropName = ExpressionExtractor.GetFullPropertyName(leftExp);
            var srcPropName = ExpressionExtractor.GetFullPropertyName(rightExp);

            if (propertiesMaps.ContainsKey(destPropName))
            {
                propertiesMaps[destPropName].Add(srcPropName);
            }
            else
            {
                propertiesMaps.Add(destPropName, new Collection<string> { srcPropName });
            }

            var subMap = Mapper.GetValidationMapper<T, T2>();

            foreach (var prop in subMap.GetMaps())
            {
                foreach (var mapped in prop.Value)
                {
                    var key = destPropName + "." + prop.Key;
                    var val = srcPropName + "." + mapped;

                    if (propertiesMaps.ContainsKey(key))
                        propertiesMaps[key].Add(val);
                    else
                        propertiesMaps.Add(key, new Collection<string> { val });
                }
            }
        }
    }
}
