namespace Galvetix.Base.ListFiltering
{
    /// <summary>
    /// A list request, as IListDataProvider takes it.
    /// </summary>
    public class ListFilter
    {
    }
}
