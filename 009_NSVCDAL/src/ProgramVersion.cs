using System;

namespace NSVCDAL {
    /// <summary>
    /// A released program build; FileContent holds the installer, appended in chunks after insert.
    /// </summary>
    public class ProgramVersion {
        public int Id { get; set; }
        public string VersionNr { get; set; }
        public string FileName { get; set; }
        public byte[] FileContent { get; set; }
        public byte[] TmpData { get; set; }
        public Guid GUID { get; set; }
        public bool IsFull { get; set; }
        public DateTime DateReleased { get; set; }
        public string ChangeLog { get; set; }
    }
}
