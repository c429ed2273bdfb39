// Stand-in for Telerik UI for WPF (drag and drop): only the members this program uses; not the
// vendor's code. Handlers are registered on the element as routed events; the stand-in tree view
// starts no drags, so they are not raised.
using System.Windows;

namespace Telerik.Windows.Controls
{
    public enum DropPosition
    {
        Before,
        Inside,
        After
    }

    /// <summary>
    /// What a tree view drag carries: the dragged item, the item under the pointer and where the
    /// drop goes relative to it.
    /// </summary>
    public class TreeViewDragDropOptions
    {
        public static readonly string Key = typeof(TreeViewDragDropOptions).FullName;

        public RadTreeViewItem DragSourceItem { get; set; }

        public RadTreeViewItem DropTargetItem { get; set; }

        public DropPosition DropPosition { get; set; }

        /// <summary>
        /// Redraws the drag preview for a changed DropPosition; the stand-in draws none.
        /// </summary>
        public void UpdateDragVisual()
        {
        }
    }
}

namespace Telerik.Windows.DragDrop
{
    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public delegate void DragDropCompletedEventHandler(object sender, DragDropCompletedEventArgs e);

    public class DragEventArgs : RoutedEventArgs
    {
        public DragEventArgs(RoutedEvent routedEvent, object data)
            : base(routedEvent)
        {
            Data = data;
        }

        public object Data { get; }

        protected override void InvokeEventHandler(System.Delegate genericHandler, object genericTarget)
        {
            ((DragEventHandler)genericHandler)(genericTarget, this);
        }
    }

    public class DragDropCompletedEventArgs : RoutedEventArgs
    {
        public DragDropCompletedEventArgs(RoutedEvent routedEvent, object data)
            : base(routedEvent)
        {
            Data = data;
        }

        public object Data { get; }

        protected override void InvokeEventHandler(System.Delegate genericHandler, object genericTarget)
        {
            ((DragDropCompletedEventHandler)genericHandler)(genericTarget, this);
        }
    }

    public static class DragDropManager
    {
        public static readonly RoutedEvent DragOverEvent = EventManager.RegisterRoutedEvent(
            "DragOver", RoutingStrategy.Bubble, typeof(DragEventHandler), typeof(DragDropManager));

        public static readonly RoutedEvent DragDropCompletedEvent = EventManager.RegisterRoutedEvent(
            "DragDropCompleted", RoutingStrategy.Bubble, typeof(DragDropCompletedEventHandler), typeof(DragDropManager));

        public static void AddDragOverHandler(UIElement element, DragEventHandler handler, bool handledEventsToo)
        {
            element.AddHandler(DragOverEvent, handler, handledEventsToo);
        }

        public static void AddDragDropCompletedHandler(UIElement element, DragDropCompletedEventHandler handler, bool handledEventsToo)
        {
            element.AddHandler(DragDropCompletedEvent, handler, handledEventsToo);
        }
    }

    public static class DragDropPayloadManager
    {
        /// <summary>
        /// The payload stored under format in a drag's data object, or null.
        /// </summary>
        public static object GetDataFromObject(object draggedData, string format)
        {
            var data = draggedData as IDataObject;
            return data != null && data.GetDataPresent(format) ? data.GetData(format) : null;
        }
    }
}
