/*
 * Runs copy rules: Populator applies each rule of a list, in list order, to one source object and
 * one destination object. There are four kinds of rule: a plain property copy, a nested-object
 * copy through the mapper, a conditional nested copy with a computed value, and an arbitrary
 * action. The expression-based rules compile their selectors and build their property setters on
 * first use, then keep them for later calls. A later rule overwrites whatever an earlier rule
 * wrote to the same property.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Galvetix.Base.Mappers.CSharpRWSelector;
using Galvetix.Base.Utils;

namespace Galvetix.Base.Mappers.ObjToObjMapper
{
    public static class Populator
    {
        /// <summary>
        ///     Used to fill the Destination object
        /// </summary>
        public static TDest Get<TSrc, TDest>(
            TSrc source,
            List<ISinglePropertyMap<TDest, TSrc>> propertieMaps)
            where TDest : new()
        {
            // Needs a parameterless constructor; each call starts from a fresh object.
            var dest = new TDest();
            return Get(source, propertieMaps, dest);
        }

        /// <summary>
        ///     Used to fill the Destination object
        /// </summary>
        public static TDest Get<TSrc, TDest>(
            TSrc source,
            List<ISinglePropertyMap<TDest, TSrc>> propertieMaps,
            TDest dest)
        {
            // A rule that throws stops the loop and leaves dest partly filled. Only
            // SinglePropertyMap catches its own errors.
            propertieMaps.ForEach(t => t.DoMap(source, dest));

            return dest;
        }
    }

    /// <summary>
    /// Copies a nested object by running the registered map into the object the destination
    /// property already holds, or into a new one when it is null.
    /// </summary>
    public class SinglePropertySubMap<TDest, TSrc, TD, TS> : ISinglePropertyMap<TDest, TSrc>
    {
        private readonly Expression<Func<TDest, TD>> _dest;
        private readonly Expression<Func<TSrc, TS>> _src;

        private PropertySelector<TDest, TD> _destSetter;
        private Func<TSrc, TS> _srcSelector;
        private Func<TDest, TD> _destSelector;
        private IMapper _mapper;
        public IMapper Mapper
        {
            get => _mapper;
            private set => _mapper = value;
        }

        public SinglePropertySubMap(Expression<Func<TDest, TD>> dest, Expression<Func<TSrc, TS>> src, IMapper mapper)
        {
            Mapper = mapper;
            _src = src;
            _dest = dest;
        }

        public void DoMap(TSrc src, TDest dest)
        {
            try
            {
                // Compiled on the first call only; later calls reuse the cached delegate.
                if (_srcSelector == null) _srcSelector = _src.Compile();
                var rawSrcVal = _srcSelector(src);

                if (_destSelector == null) _destSelector = _dest.Compile();
                // The current value is read so that an existing nested object can be filled in
                // place rather than replaced.
                var rawDestVal = _destSelector(dest);


                if (_destSetter == null) _destSetter = PropertySelector<TDest>.Create(_dest);


                // A null source clears the destination property; otherwise the existing
                // destination object is filled in place, and if it is null a new one is created
                // first.
                if (rawSrcVal != null)
                    Mapper.Map(rawSrcVal, rawDestVal ??= Activator.CreateInstance<TD>());
                else
                    rawDestVal = default(TD);

                // Always writes back, so the newly created object or the cleared default ends up
                // stored in the property.
                _destSetter.SetValue(dest, rawDestVal);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Copies one value of type T straight from a source selector to a destination property, with
    /// no conversion.
    /// </summary>
    public class SinglePropertyMap<TDest, TSrc, T> : ISinglePropertyMap<TDest, TSrc>
    {
        private readonly Expression<Func<TDest, T>> _dest;
        private readonly Expression<Func<TSrc, T>> _src;
        private PropertySelector<TDest, T> _destSetter;
        private Func<TSrc, T> _srcSelector;

        public SinglePropertyMap(Expression<Func<TDest, T>> dest, Expression<Func<TSrc, T>> src)
        {
            _src = src;
            _dest = dest;
        }

        /// <summary>
        /// Any exception from compiling, reading or setting is caught and dropped. A failing rule
        /// therefore leaves the property as it was, and the remaining rules still run.
        /// </summary>
        public void DoMap(TSrc src, TDest dest)
        {
            try
            {
                if (_srcSelector == null) _srcSelector = _src.Compile();
                var rawVal = _srcSelector(src);

                if (_destSetter == null) _destSetter = PropertySelector<TDest>.Create(_dest);
                _destSetter.SetValue(dest, rawVal);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Nested copy guarded by mapCondition, taking its source value from funcToGetVal, which
    /// receives both objects.
    /// </summary>
    public class SingleConditionalFuncSubMap<TDest, TSrc, TD, TS> : ISinglePropertyMap<TDest, TSrc>
        where TD : new()
    {
        private readonly Expression<Func<TDest, TD>> _dest;
        private readonly Expression<Func<TSrc, TS>> _src;
        private PropertySelector<TDest, TD> _destSetter;
        private Func<TDest, TD> _destSelector;

        private readonly Func<TDest, TSrc, TS> _funcToGetVal;
        private readonly Func<TDest, TSrc, bool> _mapCondition;

        private IMapper _mapper;
        public IMapper Mapper
        {
            get => _mapper;
            private set => _mapper = value;
        }

        public SingleConditionalFuncSubMap(
            Expression<Func<TDest, TD>> dest, Expression<Func<TSrc, TS>> src,
            Func<TDest, TSrc, TS> funcToGetVal, Func<TDest, TSrc, bool> mapCondition, IMapper mapper)
        {
            Mapper = mapper;
            _funcToGetVal = funcToGetVal;
            _mapCondition = mapCondition;
            _dest = dest;
            _src = src;
        }

        public void DoMap(TSrc src, TDest dest)
        {
            try
            {
                // When the condition is false, the destination property is neither read nor
                // written.
                if (!_mapCondition(dest, src)) return;
                var rawSrcVal = _funcToGetVal(dest, src);

                if (_destSelector == null) _destSelector = _dest.Compile();
                var destVal = _destSelector(dest);

                if (_destSetter == null) _destSetter = PropertySelector<TDest>.Create(_dest);

                // A missing nested object is created before the source is checked for null, but a
                // null source still ends with default(TD) being stored.
                if (destVal == null) destVal = Activator.CreateInstance<TD>();

                // Mapper.Map needs a map registered for TS ==> TD. Without one it throws, and
                // because the exception is rethrown, the whole copy stops.
                if (rawSrcVal != null) Mapper.Map(rawSrcVal, destVal);
                else destVal = default(TD);

                _destSetter.SetValue(dest, destVal);

            }
            catch (Exception)
            {
                throw;
            }
        }
    }

    public class SingleActionPropertyMap<TDest, TSrc> : ISinglePropertyMap<TDest, TSrc>
    {
        public SingleActionPropertyMap(Action<TDest, TSrc> action)
        {
            Action = action;
        }

        public Action<TDest, TSrc> Action { get; private set; }

        /// <summary>
        /// As in the sub-map rules, exceptions here are not swallowed and stop the whole copy.
        /// </summary>
        public void DoMap(TSrc src, TDest dest)
        {
            Action(dest, src);
        }
    }
}
