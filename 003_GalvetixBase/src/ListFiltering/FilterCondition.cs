namespace Galvetix.Base.ListFiltering
{
    /// <summary>
    /// One filter on a field: how to compare, and the value compared with.
    /// </summary>
    public class FilterCondition
    {
        public Condition Condition { get; set; }
        public object Value { get; set; }
    }
}
