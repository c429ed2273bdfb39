/*
 * Pairs a PartId with a PartMediaId and a Version number.
 */
namespace SYVORA
{
    public class DocMedia
    {
        public int Id { get; set; }
        public int PartId { get; set; }
        public int PartMediaId { get; set; }
        public int Version { get; set; }
    }
}
