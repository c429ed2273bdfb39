using System.Collections.Generic;

namespace Galvetix.Base.ListFiltering
{
    /// <summary>
    /// One page of list data and the count of all records the filters match.
    /// </summary>
    public class ListDataResp<T>
    {
        public IList<T> Data { get; set; }
        public int TotalCount { get; set; }
    }
}
