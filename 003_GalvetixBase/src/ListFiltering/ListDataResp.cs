namespace Galvetix.Base.ListFiltering
{
    /// <summary>
    /// The list data IListDataProvider returns.
    /// </summary>
    public class ListDataResp<T>
    {
    }
}
