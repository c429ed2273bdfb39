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
        /// Every project with its responsible user (the project's owner) and its dates.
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
