using System;
using System.Windows;
using System.Windows.Threading;

namespace BrireVia.WpfExtensions
{
    public static class UIElementExtensions
    {
        private static readonly Action EmptyDelegate = delegate { };

        /// <summary>
        /// Lets the dispatcher render pending changes of the element before the calling code goes on.
        /// </summary>
        public static void Refresh(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
    }
}
