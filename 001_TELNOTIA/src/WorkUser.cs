namespace TELNOTIA
{
    /// <summary>
    /// A plain data holder that links a user and a role to a part, with IsCurrent flagging one
    /// entry.
    /// </summary>
    public class WorkUser
    {
        public int ID { get; set; }
        public int UserID { get; set; }
        public string Name { get; set; }
        public string RoleCode { get; set; }
        public string RoleName { get; set; }
        public int PartID { get; set; }
        public bool IsCurrent { get; set; }
    }
}
