/*
 * Closing marker of a delete annotation range, paired with DeleteAnnotationRangeStart, and
 * returning false for SkipPositionBefore like the comment end marker.
 */
using Telerik.Windows.Documents.Model;

namespace Galvetix.Telerik.Extensions.Annotations
{
    public class DeleteAnnotationRangeEnd : AnnotationRangeEnd
    {
        public override bool SkipPositionBefore
        {
            get { return false; }
        }

        /// <summary>
        /// Pairs this end with the delete start type.
        /// </summary>
        protected override AnnotationRangeStart CreateRangeStartInstance()
        {
            return new DeleteAnnotationRangeStart();
        }

        protected override DocumentElement CreateNewElementInstance()
        {
            return new DeleteAnnotationRangeEnd();
        }

        protected override void CopyContentFromOverride(DocumentElement fromElement)
        {
        }
    }
}
