/*
 * Flat login report row where the user and client are display strings, unlike the ids and
 * navigation properties UserLogin carries.
 */
using System;

namespace NSVCDAL {
    public class UserLoginsReportView {
        public int Id { get; set; }
        public string User { get; set; }
        public string Client { get; set; }
        public DateTime DateAndTime { get; set; }
        public string OsVersion { get; set; }
        public string DotNetVersion { get; set; }
        public string ProgramVersion { get; set; }
        public bool RequestNewVersion { get; set; }
    }
}
