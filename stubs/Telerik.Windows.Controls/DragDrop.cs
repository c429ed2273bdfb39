// Stand-in for Telerik UI for WPF (drag and drop): only the members this program uses; not the
// vendor's code. The stand-in tree view starts no drags, so no drag event is raised.
using System;
using System.Windows;

namespace Telerik.Windows.Controls
{
    public enum DropPosition
    {
        Before,
        Inside,
        After
    }

    public enum DropAction
    {
        Move,
        None
    }

    /// <summary>
    /// What a tree view drag carries: the dragged item, the item under the pointer and where the
    /// drop goes relative to it.
    /// </summary>
    public class TreeViewDragDropOptions
    {
        public static readonly string Key = typeof(TreeViewDragDropOptions).FullName;

        public RadTreeViewItem DragSourceItem { get; }

        public RadTreeViewItem DropTargetItem { get; }

        public DropPosition DropPosition { get; set; }

        /// <summary>
        /// What the drop does; None refuses it.
        /// </summary>
        public DropAction DropAction { get; set; }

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

    public class DragEventArgs : EventArgs
    {
        public object Data { get; }
    }

    public class DragDropCompletedEventArgs : RoutedEventArgs
    {
        public object Data { get; }
    }

    /// <summary>The stand-in tree view starts no drags, so the handlers are never called and need not be kept.</summary>
    public static class DragDropManager
    {
        public static void AddDragOverHandler(UIElement element, DragEventHandler handler, bool handledEventsToo)
        {
        }

        public static void AddDragDropCompletedHandler(UIElement element, DragDropCompletedEventHandler handler, bool handledEventsToo)
        {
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
