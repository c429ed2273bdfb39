namespace Galvetix.Base.ListFiltering
{
    /// <summary>
    /// One sort key: its direction.
    /// </summary>
    public class OrderCondition
    {
        public bool Asc { get; set; }
    }
}
