/*
 * A client record: a numeric Id with full and short names.
 */
namespace NSVCDAL {
    public class Client {
        public int Id { get; set; }
        public string FullName { get; set; }
        public string ShortName { get; set; }
    }
}
