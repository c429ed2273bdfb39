/*
 * Copies data from a source object to a destination in three modes, Map, Flat and Unflat; each has
 * one overload that creates the destination through its parameterless constructor and one that
 * fills a destination the caller supplies. A validation mapper for a source and destination type
 * pair is also available.
 */
using System.Linq.Expressions;

namespace Galvetix.Base.Mappers
{
    public interface IMapper
    {
        TDestination Map<TSource, TDestination>(TSource source) where TDestination : new();
        TDestination Map<TSource, TDestination>(TSource source, TDestination destination);

        TDestination Flat<TSource, TDestination>(TSource source) where TDestination : new();
        TDestination Flat<TSource, TDestination>(TSource source, TDestination destination);

        TDestination Unflat<TSource, TDestination>(TSource source) where TDestination : new();
        TDestination Unflat<TSource, TDestination>(TSource source, TDestination destination);

        IValidationMapper<TSource, TDestination> GetValidationMapper<TSource, TDestination>();
    }
}
