using System.Collections.Generic;

namespace Galvetix.Base.ListFiltering
{
    /// <summary>
    /// A list request: filters, sort keys in order, and the page wanted.
    /// </summary>
    public class ListFilter
    {
        public List<FilterCondition> Filters { get; set; }
        public List<OrderCondition> Orders { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
    }
}
