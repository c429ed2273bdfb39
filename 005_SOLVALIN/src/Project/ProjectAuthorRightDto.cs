using Galvetix.Base.Dto;

namespace SOLVALIN.Project
{
    /// <summary>
    /// An author right code with its display text.
    /// </summary>
    public class ProjectAuthorRightDto : LookupDto
    {
        public ProjectAuthorRightDto(int id, string hri)
            : base(id, hri)
        {
        }
    }
}
