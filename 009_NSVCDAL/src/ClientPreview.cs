namespace NSVCDAL {
    /// <summary>
    /// A web preview address; rows with a null ClientId serve every client.
    /// </summary>
    public class ClientPreview {
        public int Id { get; set; }
        public int? ClientId { get; set; }
        public string Url { get; set; }
        public bool IsInternal { get; set; }
        public string ServerIp { get; set; }
        public bool AllowConnection { get; set; }
    }
}
