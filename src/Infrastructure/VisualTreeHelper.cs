/*
 * Walks up the visual tree from an element and returns the nearest ancestor of type T, never the
 * element itself. Returns null when the root is reached without a match.
 */
using System.Windows;
using System.Windows.Media;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    public static class VisualTreeHelper
    {
        public static T GetAncestor<T>(this DependencyObject element)
            where T : class
        {

            while (element != null)
            {
                // The WPF helper is fully qualified because this class shares its name.
                DependencyObject parent = System.Windows.Media.VisualTreeHelper.GetParent(element);
                if (parent is T)
                    return parent as T;

                element = parent;
            }
            return default(T);

        }

    }
}
