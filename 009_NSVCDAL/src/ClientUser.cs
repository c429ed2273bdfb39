namespace NSVCDAL {
    /// <summary>
    /// Links a user to a client; AllowConnection can bar the user without deleting the link.
    /// </summary>
    public class ClientUser {
        public int UserId { get; set; }
        public int ClientId { get; set; }
        public bool AllowConnection { get; set; }

        public virtual User User { get; set; }
        public virtual Client Client { get; set; }
    }
}
