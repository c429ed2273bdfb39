/*
 * A user account row with a login name, password, full name and deleted flag.
 */
namespace NSVCDAL {
    public class User {
        public int Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string FullName { get; set; }
        public bool IsDeleted { get; set; }
    }
}
