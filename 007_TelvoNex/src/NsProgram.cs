using System.Collections.Generic;
using System.Linq;
using SYVORA;

namespace TelvoNex
{
    /// <summary>
    /// Program-wide data lists read from the publisher database.
    /// </summary>
    public static class NsProgram
    {
        /// <summary>
        /// Every project with its responsible user (the project's owner), its dates and the counts
        /// of its parts (groups) and members not marked deleted.
        /// </summary>
        public static List<NsProjectItem> GetProjectsList()
        {
            using (var db = new SmartDbContext(false))
            {
                return db.Projects.Select(p => new NsProjectItem
                {
                    id = p.ID,
                    Title = p.Title,
                    finished = p.finished,
                    start_date = p.start_date,
                    finish_date = p.finish_date,
                    plan_finish_date = p.plan_finish_date,
                    keywords = p.keywords,
                    partsCount = p.PriemoneGroups.Count(g => !g.IsDeleted),
                    usersCount = p.j_project_users.Count(u => !u.IsDeleted),
                    Owner = p.Owner,
                    responsible_user = p.Owner
                }).ToList();
            }
        }
    }

    /// <summary>
    /// A project row as the projects view lists it.
    /// </summary>
    public class NsProjectItem : ListProject
    {
        public int responsible_user { get; set; }
    }
}
