// Stand-in for Telerik UI for WPF (rich text editor UI layers), written from this program's callers:
// only the members 002 and 007 use; not the vendor's code. Layers are kept in order and handed their
// document; with no layout engine, an update sees no visible boxes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Telerik.Windows.Documents.Layout;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.UI.Layers;

namespace Telerik.Windows.Documents.UI
{
    public interface IUILayerContainer
    {
        UILayerCollection UILayers { get; }
    }

    public interface IDocumentEditorPresenterContainer
    {
        void UpdateEditorLayout();
    }

    /// <summary>Shows a document inside its owner, the rich text box.</summary>
    public class DocumentPresenter
    {
        internal DocumentPresenter(IDocumentEditorPresenterContainer owner)
        {
            Owner = owner;
        }

        public IDocumentEditorPresenterContainer Owner { get; }

        /// <summary>The stand-in draws no document UI, so there is nothing to rebuild.</summary>
        public void RecreateUI()
        {
        }
    }

    public enum DocumentEditorType { Main, Note }

    /// <summary>The stand-in has no note editors, so the active editor never changes and this is never raised.</summary>
    public class ActiveDocumentEditorChangedEventArgs : EventArgs
    {
        public DocumentEditorType DocumentEditorType { get; }
    }
}

namespace Telerik.Windows.Documents.UI.Layers
{
    public interface IUILayer
    {
        string Name { get; }
    }

    public static class DefaultUILayers
    {
        public const string HighlightDecoration = "HighlightDecoration";
    }

    /// <summary>The layers of an editor, in drawing order.</summary>
    public class UILayerCollection : IEnumerable<IUILayer>
    {
        private readonly List<IUILayer> _layers = new List<IUILayer>();

        /// <summary>Inserts the layer after the named one, or at the end when there is no layer of that name.</summary>
        public void AddAfter(string layerName, IUILayer layer)
        {
            var index = _layers.FindIndex(l => l.Name == layerName);
            _layers.Insert(index < 0 ? _layers.Count : index + 1, layer);
        }

        public IEnumerator<IUILayer> GetEnumerator()
        {
            return _layers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class UILayerUpdateContext
    {
        internal UILayerUpdateContext(DocumentPresenter presenter)
        {
            Presenter = presenter;
        }

        public DocumentPresenter Presenter { get; }

        public IEnumerable<T> GetVisibleLayoutBoxes<T>() where T : LayoutBox
        {
            return Enumerable.Empty<T>();
        }

        public IEnumerable<FloatingBlockLayoutBox> GetVisibleFloatingBlocks()
        {
            return Enumerable.Empty<FloatingBlockLayoutBox>();
        }

        public IEnumerable<SpanLayoutBox> GetVisibleTextLayoutBoxes()
        {
            return Enumerable.Empty<SpanLayoutBox>();
        }
    }

    /// <summary>A layer that draws decoration elements over the document.</summary>
    public abstract class DecorationUILayerBase : IUILayer
    {
        private RadDocument _document;

        public virtual string Name => GetType().Name;

        public RadDocument Document
        {
            get { return _document; }
            internal set
            {
                if (_document == value) return;
                OnDocumentChanging();
                _document = value;
                OnDocumentChanged();
            }
        }

        /// <summary>The stand-in draws nothing, so the element is not shown.</summary>
        protected void AddDecorationElement(UIElement element)
        {
        }

        /// <summary>Draws the layer again for the context.</summary>
        public void UpdateViewPort(UILayerUpdateContext context)
        {
            UpdateUIViewPortOverride(context);
        }

        public virtual void UpdateUIViewPortOverride(UILayerUpdateContext context)
        {
        }

        protected virtual void OnDocumentChanging()
        {
        }

        protected virtual void OnDocumentChanged()
        {
        }
    }
}

namespace Telerik.Windows.Documents.UI.Extensibility
{
    /// <summary>Marks a class as a builder of an editor's UI layers.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomUILayersBuilderAttribute : Attribute
    {
    }

    public class UILayersBuilder
    {
        internal void BuildUILayers(IUILayerContainer uiLayerContainer)
        {
            BuildUILayersOverride(uiLayerContainer);
        }

        protected virtual void BuildUILayersOverride(IUILayerContainer uiLayerContainer)
        {
        }
    }
}
