using System.Windows;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    /// <summary>
    /// Wraps a selectable view so callers can watch its load, unload and focus events, read or set
    /// its selected item, and give it focus.
    /// </summary>
    public interface INavigationProxy
    {
        event RoutedEventHandler Loaded;
        event RoutedEventHandler Unloaded;
        event RoutedEventHandler GotFocus;

        object SelectedItem { get; set; }

        void EnsureItemSelected();
        void Focus();
    }
}
