/*
 * Holds one user login: its time, the reported OS, .NET and program versions, and whether a new
 * version was requested.
 */
using System;

namespace NSVCDAL {
    public class UserLogin {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int ClienServertId { get; set; }
        public DateTime DateAndTime { get; set; }
        public string OsVersion { get; set; }
        public string DotNetVersion { get; set; }
        public string ProgramVersion { get; set; }
        public bool RequestNewVersion { get; set; }

        /// <summary>
        /// Virtual navigation properties, so Entity Framework can load them lazily.
        /// </summary>
        public virtual ClientServer ClientServer { get; set; }
        public virtual User User { get; set; }
    }
}
