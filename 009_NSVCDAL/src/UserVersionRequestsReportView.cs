/*
 * Flat version request report row with the user's full name and client as text; the version stays
 * an id.
 */
using System;

namespace NSVCDAL {
    public class UserVersionRequestsReportView {
        public int Id { get; set; }
        public string FullName { get; set; }
        public string Client { get; set; }
        public DateTime DateAndTime { get; set; }
        public string OldVersion { get; set; }
        public int ProgramVersionId { get; set; }
    }
}
