/*
 * Summary row for one project with its dates, completion flag, keywords, owner and counts of parts
 * and users.
 */
namespace SYVORA
{
    using System;
    
    public class ListProject
    {
        public int id { get; set; }
        public string Title { get; set; }
        public bool finished { get; set; }
        /// <summary>
        /// finish_date and plan_finish_date may be null, unlike start_date, which always holds a
        /// value.
        /// </summary>
        public Nullable<System.DateTime> finish_date { get; set; }
        public System.DateTime start_date { get; set; }
        public string keywords { get; set; }
        public Nullable<System.DateTime> plan_finish_date { get; set; }
        /// <summary>
        /// The counts are nullable, so a missing count stays null rather than zero.
        /// </summary>
        public Nullable<int> partsCount { get; set; }
        public Nullable<int> usersCount { get; set; }
        public int Owner { get; set; }
    }
}
