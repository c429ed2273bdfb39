namespace NSVCDAL {
    /// <summary>
    /// One database server a client may connect to; IsInternal marks the office network address.
    /// </summary>
    public class ClientServer {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string ServerName { get; set; }
        public string Port { get; set; }
        public string DatabaseName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool IsIntegratedSecurity { get; set; }
        public bool AllowConnection { get; set; }
        public bool IsInternal { get; set; }
    }
}
