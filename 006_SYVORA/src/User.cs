/*
 * Holds one user account with a login name, a password string, a full name and an IsDeleted flag.
 * It also holds collections that link the user to comments, project memberships, projects,
 * workflow history, access rights and document files.
 */
namespace SYVORA
{
    using System.Collections.Generic;
    
    public partial class User
    {
        public User()
        {
            // All six collections start as empty HashSets, so a new User can take adds at once;
            // any setter can still assign null later.
            this.Comments = new HashSet<Comment>();
            this.j_project_users = new HashSet<j_project_users>();
            this.Projects = new HashSet<Project>();
            this.WorkflowHistories = new HashSet<WorkflowHistory>();
            this.AccessRights = new HashSet<AccessRight>();
            this.DocFiles = new HashSet<DocFile>();
        }
    
        public int ID { get; set; }
        public string User_Name { get; set; }
        public string User_Pass { get; set; }
        public string Full_name { get; set; }
        public bool IsDeleted { get; set; }
    
        public virtual ICollection<Comment> Comments { get; set; }
        public virtual ICollection<j_project_users> j_project_users { get; set; }
        public virtual ICollection<Project> Projects { get; set; }
        public virtual ICollection<WorkflowHistory> WorkflowHistories { get; set; }
        public virtual ICollection<AccessRight> AccessRights { get; set; }
        public virtual ICollection<DocFile> DocFiles { get; set; }
    }
}
