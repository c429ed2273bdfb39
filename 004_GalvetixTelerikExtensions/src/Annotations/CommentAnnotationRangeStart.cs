/*
 * Opening marker of a comment annotation range, paired with CommentAnnotationRangeEnd, which
 * creates this type as its start. It can carry a caller-supplied string in the inherited Tag
 * property, set by one constructor; the parameterless constructor leaves Tag unset.
 */
using Telerik.Windows.Documents.Model;

namespace Galvetix.Telerik.Extensions.Annotations
{
    public class CommentAnnotationRangeStart : AnnotationRangeStart
    {
        #region ctor(string tag)
        //---------------------------------------------------------------------------------------------------

        public CommentAnnotationRangeStart(string tag)
        {
            // Stores the string in the inherited Tag as given; null or empty values are not
            // checked.
            this.Tag = tag;
        }
        #endregion


        // Properties ---------------------------------------------------------------------------------------

        #region public override bool SkipPositionBefore
        //---------------------------------------------------------------------------------------------------

        public override bool SkipPositionBefore
        {
            // Constant true, the opposite of the end marker's false.
            get { return true; }
        }
        #endregion


        #region public CommentAnnotationRangeStart()
        //---------------------------------------------------------------------------------------------------

        public CommentAnnotationRangeStart()
        {
        }
        #endregion


        // Methods ------------------------------------------------------------------------------------------

        #region protected override void CopyContentFromOverride(DocumentElement fromElement)
        //---------------------------------------------------------------------------------------------------

        protected override void CopyContentFromOverride(DocumentElement fromElement)
        {
        }
        #endregion


        #region protected override DocumentElement CreateNewElementInstance()
        //---------------------------------------------------------------------------------------------------

        protected override DocumentElement CreateNewElementInstance()
        {
            // Uses the parameterless constructor, so the new element starts without this
            // instance's tag, and CopyContentFromOverride adds no copying of its own.
            return new CommentAnnotationRangeStart();
        }
        #endregion
    }
}
