namespace Galvetix.Base.ListFiltering
{
    /// <summary>
    /// One sort key: the field and its direction.
    /// </summary>
    public class OrderCondition
    {
        public string FieldName { get; set; }
        public bool Asc { get; set; }
    }
}
