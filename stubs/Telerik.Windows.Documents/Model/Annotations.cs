// Stand-in for Telerik UI for WPF (rich text document model), written from this program's callers:
// only the members 002, 004 and 007 use; not the vendor's code. Range markers pair genuinely
// (start.End / end.Start), because 004's own logic runs over the pairs.
using System.Collections.Generic;

namespace Telerik.Windows.Documents.Model
{
    /// <summary>The inline that opens an annotation range; its End is the marker that closes it.</summary>
    public class AnnotationRangeStart : Inline
    {
        public AnnotationRangeEnd End { get; internal set; }

        /// <summary>Whether a caret position just before the marker is skipped.</summary>
        public virtual bool SkipPositionBefore => false;
    }

    /// <summary>The inline that closes an annotation range; its Start is the marker that opens it.</summary>
    public class AnnotationRangeEnd : Inline
    {
        public AnnotationRangeStart Start { get; internal set; }

        public virtual bool SkipPositionBefore => false;

        public void PairWithStart(AnnotationRangeStart start)
        {
            if (Start != null && Start.End == this) Start.End = null;
            Start = start;
            if (start != null) start.End = this;
        }

        /// <summary>A new start of the kind this end closes; used when an end is copied without its start.</summary>
        protected virtual AnnotationRangeStart CreateRangeStartInstance()
        {
            return new AnnotationRangeStart();
        }

        internal AnnotationRangeStart NewRangeStart()
        {
            return CreateRangeStartInstance();
        }
    }

    public class BookmarkRangeStart : AnnotationRangeStart
    {
        public string Name { get; set; }

        protected override void CopyContentFromOverride(DocumentElement fromElement)
        {
            base.CopyContentFromOverride(fromElement);
            Name = ((BookmarkRangeStart)fromElement).Name;
        }
    }

    public class BookmarkRangeEnd : AnnotationRangeEnd
    {
        protected override AnnotationRangeStart CreateRangeStartInstance() => new BookmarkRangeStart();
    }

    public class HyperlinkInfo
    {
        public string NavigateUri { get; }

        public bool IsAnchor { get; }
    }

    public class HyperlinkRangeStart : AnnotationRangeStart
    {
        public HyperlinkInfo HyperlinkInfo { get; set; }

        protected override void CopyContentFromOverride(DocumentElement fromElement)
        {
            base.CopyContentFromOverride(fromElement);
            HyperlinkInfo = ((HyperlinkRangeStart)fromElement).HyperlinkInfo;
        }
    }

    public class HyperlinkRangeEnd : AnnotationRangeEnd
    {
        protected override AnnotationRangeStart CreateRangeStartInstance() => new HyperlinkRangeStart();
    }

    public class ReadOnlyRangeStart : AnnotationRangeStart
    {
    }

    public class ReadOnlyRangeEnd : AnnotationRangeEnd
    {
        protected override AnnotationRangeStart CreateRangeStartInstance() => new ReadOnlyRangeStart();
    }

    public class CommentRangeStart : AnnotationRangeStart
    {
    }

    public class CommentRangeEnd : AnnotationRangeEnd
    {
        protected override AnnotationRangeStart CreateRangeStartInstance() => new CommentRangeStart();
    }

    public enum PermissionType { Editable }

    public class PermissionRangeInfo
    {
        public string Name { get; set; }

        public PermissionType Type { get; set; }
    }

    public class PermissionRangeStart : AnnotationRangeStart
    {
        public PermissionRangeInfo Info { get; set; }

        protected override void CopyContentFromOverride(DocumentElement fromElement)
        {
            base.CopyContentFromOverride(fromElement);
            Info = ((PermissionRangeStart)fromElement).Info;
        }
    }

    public class PermissionRangeEnd : AnnotationRangeEnd
    {
        /// <summary>Setting the start pairs the two markers.</summary>
        public new PermissionRangeStart Start
        {
            get { return (PermissionRangeStart)base.Start; }
            set { PairWithStart(value); }
        }

        protected override AnnotationRangeStart CreateRangeStartInstance() => new PermissionRangeStart();
    }
}

namespace Telerik.Windows.Documents.Model.Notes
{
    using Telerik.Windows.Documents.Model;

    public class Note
    {
        /// <summary>The note's text, a document of its own.</summary>
        public RadDocument Body { get; set; }
    }

    public class FootnoteRangeStart : AnnotationRangeStart
    {
        public Note Note { get; set; }

        protected override void CopyContentFromOverride(DocumentElement fromElement)
        {
            base.CopyContentFromOverride(fromElement);
            var note = ((FootnoteRangeStart)fromElement).Note;
            Note = note == null ? null : new Note { Body = (RadDocument)note.Body?.CreateDeepCopy() };
        }
    }

    public class FootnoteRangeEnd : AnnotationRangeEnd
    {
        protected override AnnotationRangeStart CreateRangeStartInstance() => new FootnoteRangeStart();
    }
}
