/*
 * An access right row with an id, a title and a deleted flag.
 */
namespace SYVORA
{
    public class AccessRight
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public bool IsDeleted { get; set; }
    }
}
