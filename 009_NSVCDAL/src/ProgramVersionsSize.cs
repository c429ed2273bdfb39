/*
 * Pairs an Id with a nullable Size, so the size may be missing.
 */
namespace NSVCDAL {
    public class ProgramVersionsSize {
        public int Id { get; set; }
        public long? Size { get; set; }
    }
}
