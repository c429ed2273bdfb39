/*
 * Closing marker of a comment annotation range in a Telerik rich-text document, paired with
 * CommentAnnotationRangeStart. It only fixes a constant flag and tells the base class which types
 * to create.
 */
using Telerik.Windows.Documents.Model;

namespace Galvetix.Telerik.Extensions.Annotations
{
    public class CommentAnnotationRangeEnd : AnnotationRangeEnd
    {
        #region public override bool SkipPositionBefore

        /// <summary>
        /// Constant false, the opposite of CommentAnnotationRangeStart, which returns true.
        /// </summary>
        public override bool SkipPositionBefore
        {
            get { return false; }
        }
        #endregion


        #region protected override AnnotationRangeStart CreateRangeStartInstance()

        /// <summary>
        /// Ties this end to its start type; returning another type would pair the end with a
        /// different annotation kind.
        /// </summary>
        protected override AnnotationRangeStart CreateRangeStartInstance()
        {
            return new CommentAnnotationRangeStart();
        }
        #endregion


        #region protected override DocumentElement CreateNewElementInstance()

        protected override DocumentElement CreateNewElementInstance()
        {
            return new CommentAnnotationRangeEnd();
        }
        #endregion


        #region protected override void CopyContentFromOverride(DocumentElement fromElement)

        protected override void CopyContentFromOverride(DocumentElement fromElement)
        {
        }
        #endregion
    }
}
