using System;

namespace SOLVALIN.xDocControl
{
    /// <summary>
    /// A document user (comment author or the document's current owner) with the owner role code
    /// and its display name.
    /// </summary>
    [Serializable]
    public class xDocUser
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string RoleId { get; set; }
        public string RoleName { get; set; }

        public xDocUser()
        {
        }

        public xDocUser(int id, string name, string roleId, string roleName)
        {
            this.Id = id;
            this.Name = name;
            this.RoleId = roleId;
            this.RoleName = roleName;
        }
    }
}
