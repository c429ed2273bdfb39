/*
 * Flat record joining one comment with its author's full name and the titles of its part,
 * implementation, group and project.
 */
namespace SYVORA
{
    using System;
    
    public class ListCommentsForPM
    {
        /// <summary>
        /// CommentId is a long, while the other ids are nullable ints and may be absent.
        /// </summary>
        public long CommentId { get; set; }
        public Nullable<int> ProjectId { get; set; }
        public Nullable<int> PartId { get; set; }
        public Nullable<int> UserId { get; set; }
        public string UserFullName { get; set; }
        public string CommentsText { get; set; }
        public string PartTitle { get; set; }
        public string ImplementationTitle { get; set; }
        public string GroupTitle { get; set; }
        public string ProjectTitle { get; set; }
    }
}
