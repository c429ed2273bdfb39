/*
 * Turns a list filter into list response data of a class type that has a parameterless
 * constructor.
 */
namespace Galvetix.Base.ListFiltering
{
    public interface IListDataProvider<TOut>
        where TOut : class, new()
    {
        ListDataResp<TOut> GetListData(ListFilter filter);
    }
}
