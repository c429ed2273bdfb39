using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace TelvoNex.Helpers.Base
{
    /// <summary>
    /// Walks the visual tree below an element.
    /// </summary>
    public static class VisualTreeHelpers
    {
        /// <summary>
        /// Every visual descendant of type T, depth first; a null parent gives none.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    yield return found;
                foreach (var descendant in FindVisualChildren<T>(child))
                    yield return descendant;
            }
        }
    }
}
