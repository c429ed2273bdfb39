namespace Galvetix.Base.Dto
{
    /// <summary>
    /// An id with its human-readable text (Hri), as shown in lookup lists.
    /// </summary>
    public class LookupDto
    {
        public LookupDto(int id, string hri)
        {
            Id = id;
            Hri = hri;
        }

        public int Id { get; set; }
        public string Hri { get; set; }
    }
}
