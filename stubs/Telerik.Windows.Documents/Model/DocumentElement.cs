// Stand-in for Telerik UI for WPF (rich text document model), written from this program's callers:
// only the members 002, 004 and 007 use; not the vendor's code. The element tree (parent/children,
// typed child collections, deep copy) genuinely works, because 004's own logic runs over it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Documents.Layout;

namespace Telerik.Windows.Documents.Model
{
    /// <summary>
    /// A node of the document tree: document -> sections -> blocks (paragraphs, tables -> rows -> cells -> blocks)
    /// -> inlines (spans, images, annotation markers).
    /// </summary>
    public class DocumentElement
    {
        internal readonly List<DocumentElement> ChildList = new List<DocumentElement>();

        public string Tag { get; set; }

        public DocumentElement Parent { get; internal set; }

        public DocumentElementCollection<DocumentElement> Children => new DocumentElementCollection<DocumentElement>(this);

        public IEnumerable<T> EnumerateChildrenOfType<T>() where T : DocumentElement
        {
            // Materialised, so callers may change the tree while they walk the result.
            return Descendants().OfType<T>().ToList();
        }

        internal IEnumerable<DocumentElement> Descendants()
        {
            foreach (var child in ChildList.ToList())
            {
                yield return child;
                foreach (var d in child.Descendants())
                    yield return d;
            }
        }

        /// <summary>
        /// Copies the element with its whole subtree. Annotation ends copied together with their start are paired
        /// with the copied start.
        /// </summary>
        public DocumentElement CreateDeepCopy()
        {
            var map = new Dictionary<DocumentElement, DocumentElement>();
            var copy = CopyTree(map);
            foreach (var pair in map)
            {
                if (pair.Key is AnnotationRangeEnd end && end.Start != null && map.TryGetValue(end.Start, out var startCopy))
                    ((AnnotationRangeEnd)pair.Value).PairWithStart((AnnotationRangeStart)startCopy);
            }
            return copy;
        }

        internal DocumentElement CopyTree(Dictionary<DocumentElement, DocumentElement> map)
        {
            var copy = CreateNewElementInstance();
            copy.CopyContentFromOverride(this);
            map[this] = copy;
            foreach (var child in ChildList)
                copy.AppendChild(child.CopyTree(map));
            return copy;
        }

        /// <summary>A copy of the element's own content, without children.</summary>
        internal DocumentElement CopyShallow()
        {
            var copy = CreateNewElementInstance();
            copy.CopyContentFromOverride(this);
            return copy;
        }

        protected virtual DocumentElement CreateNewElementInstance()
        {
            return (DocumentElement)Activator.CreateInstance(GetType());
        }

        /// <summary>Copies the element's own content (not its children) from another element of its kind.</summary>
        protected virtual void CopyContentFromOverride(DocumentElement fromElement)
        {
            Tag = fromElement.Tag;
        }

        internal void AppendChild(DocumentElement child)
        {
            InsertChild(ChildList.Count, child);
        }

        internal void InsertChild(int index, DocumentElement child)
        {
            child.Parent?.ChildList.Remove(child);
            child.Parent = this;
            ChildList.Insert(index, child);
        }

        internal bool RemoveChild(DocumentElement child)
        {
            if (!ChildList.Remove(child)) return false;
            child.Parent = null;
            return true;
        }
    }

    /// <summary>The children of an element, seen as elements of type T.</summary>
    public class DocumentElementCollection<T> : IEnumerable<T> where T : DocumentElement
    {
        private readonly DocumentElement _owner;

        internal DocumentElementCollection(DocumentElement owner)
        {
            _owner = owner;
        }

        public int Count => _owner.ChildList.Count;

        public T First => (T)_owner.ChildList.FirstOrDefault();

        public T Last => (T)_owner.ChildList.LastOrDefault();

        public void Add(T item)
        {
            _owner.AppendChild(item);
        }

        public void AddBefore(T existing, T item)
        {
            _owner.InsertChild(IndexOfExisting(existing), item);
        }

        public void AddAfter(T existing, T item)
        {
            _owner.InsertChild(IndexOfExisting(existing) + 1, item);
        }

        public bool Remove(T item)
        {
            return _owner.RemoveChild(item);
        }

        private int IndexOfExisting(T existing)
        {
            var index = _owner.ChildList.IndexOf(existing);
            if (index < 0) throw new ArgumentException("The element is not in this collection.", nameof(existing));
            return index;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // A snapshot, so callers may remove children while they walk them.
            return _owner.ChildList.ToList().Cast<T>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SectionCollection : DocumentElementCollection<Section>
    {
        internal SectionCollection(DocumentElement owner) : base(owner) { }
    }

    public class Section : DocumentElement
    {
        public DocumentElementCollection<Block> Blocks => new DocumentElementCollection<Block>(this);

        public new DocumentElementCollection<Block> Children => Blocks;

        public PageOrientation PageOrientation { get; set; }

        protected override void CopyContentFromOverride(DocumentElement fromElement)
        {
            base.CopyContentFromOverride(fromElement);
            PageOrientation = ((Section)fromElement).PageOrientation;
        }
    }

    public class Block : DocumentElement
    {
        /// <summary>The style the block carries, or null.</summary>
        public StyleDefinition Style { get; set; }

        protected override void CopyContentFromOverride(DocumentElement fromElement)
        {
            base.CopyContentFromOverride(fromElement);
            Style = ((Block)fromElement).Style;
        }
    }

    public class Paragraph : Block
    {
        public DocumentElementCollection<Inline> Inlines => new DocumentElementCollection<Inline>(this);

        public string StyleName
        {
            get { return Style?.Name; }
            set { Style = value == null ? null : new StyleDefinition { Name = value }; }
        }

        public bool IsHeading => StyleName != null && StyleName.StartsWith(RadDocumentDefaultStyles.HeadingStylePrefix, StringComparison.Ordinal);

        public bool IsInList => ListId >= 0;

        public int ListId { get; set; } = -1;

        public int ListLevel { get; set; }

        public double LeftIndent { get; set; }

        public RadTextAlignment TextAlignment { get; set; }

        internal System.Windows.FlowDirection FlowDirection { get; set; }

        protected override void CopyContentFromOverride(DocumentElement fromElement)
        {
            base.CopyContentFromOverride(fromElement);
            var from = (Paragraph)fromElement;
            ListId = from.ListId;
            ListLevel = from.ListLevel;
            LeftIndent = from.LeftIndent;
            TextAlignment = from.TextAlignment;
            FlowDirection = from.FlowDirection;
        }
    }

    public class Inline : DocumentElement
    {
        private InlineLayoutBox _box;

        /// <summary>
        /// The stand-in lays out no text: each inline has one box of its own, which is a formatting symbol only when
        /// the inline is one.
        /// </summary>
        public InlineLayoutBox FirstLayoutBox => _box ?? (_box = new InlineLayoutBox(this));

        public InlineLayoutBox LastLayoutBox => FirstLayoutBox;

        /// <summary>Number of positions the inline spans: its text length for a span, one otherwise.</summary>
        internal virtual int Length => 1;
    }
}
