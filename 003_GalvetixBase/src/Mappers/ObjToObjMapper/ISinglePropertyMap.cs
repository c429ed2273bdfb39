/*
 * Maps one source onto one destination; DoMap takes the source first, although TDest is the first
 * type parameter.
 */
namespace Galvetix.Base.Mappers.ObjToObjMapper
{
    public interface ISinglePropertyMap<in TDest, in TSrc>
    {
        void DoMap(TSrc src, TDest dest);
    }
}
