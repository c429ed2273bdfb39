/*
 * Records a user's program version request, keeping their previous version in OldVersion and
 * linking the user and requested version.
 */
using System;

namespace NSVCDAL {
    public class UserVersionRequest {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int ProgramVersionId { get; set; }
        public DateTime DateAndTime { get; set; }
        public string OldVersion { get; set; }

        public virtual ProgramVersion ProgramVersion { get; set; }
        public virtual User User { get; set; }
    }
}
