/*
 * Closing marker of a keyword annotation range, paired with KeywordAnnotationRangeStart, and
 * returning false for SkipPositionBefore like the other end markers.
 */
using Telerik.Windows.Documents.Model;

namespace Galvetix.Telerik.Extensions.Annotations
{
    public class KeywordAnnotationRangeEnd : AnnotationRangeEnd
    {
        public override bool SkipPositionBefore
        {
            get { return false; }
        }

        /// <summary>
        /// Pairs this end with the keyword start type.
        /// </summary>
        protected override AnnotationRangeStart CreateRangeStartInstance()
        {
            return new KeywordAnnotationRangeStart();
        }

        protected override DocumentElement CreateNewElementInstance()
        {
            return new KeywordAnnotationRangeEnd();
        }

        protected override void CopyContentFromOverride(DocumentElement fromElement)
        {
        }
    }
}
