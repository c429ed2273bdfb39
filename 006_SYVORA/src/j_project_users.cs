/*
 * Links one User to one Project, with flags for the roles the user holds there and an IsDeleted
 * flag.
 */
namespace SYVORA
{
    public class j_project_users
    {
        public int id { get; set; }
        public int User_ID { get; set; }
        public int project_ID { get; set; }
        /// <summary>
        /// The role flags are independent, so one user may hold several roles in the same project.
        /// </summary>
        public bool IsProjectManager { get; set; }
        public bool IsAuthor { get; set; }
        public bool IsSubjectExpert { get; set; }
        public bool IsEditor { get; set; }
        public bool IsLanguageExpert { get; set; }
        public bool IsDeleted { get; set; }
    
        public virtual User User { get; set; }
        public virtual Project Project { get; set; }
    }
}
