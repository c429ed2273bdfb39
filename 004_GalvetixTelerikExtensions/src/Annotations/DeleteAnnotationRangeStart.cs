/*
 * Opening marker of a delete annotation range, optionally tagged through the inherited Tag
 * property; SkipPositionBefore is true, unlike its end marker.
 */
using Telerik.Windows.Documents.Model;

namespace Galvetix.Telerik.Extensions.Annotations
{
    public class DeleteAnnotationRangeStart : AnnotationRangeStart
    {
        public DeleteAnnotationRangeStart(string tag)
        {
            this.Tag = tag;
        }


        public override bool SkipPositionBefore
        {
            get { return true; }
        }


        public DeleteAnnotationRangeStart()
        {
        }


        protected override void CopyContentFromOverride(DocumentElement fromElement)
        {
        }


        protected override DocumentElement CreateNewElementInstance()
        {
            // Built with the parameterless constructor, so the new instance starts without this
            // one's tag.
            return new DeleteAnnotationRangeStart();
        }
    }
}
