/*
 * Adapts a DataGrid to INavigationProxy so NavigationManager can treat it like any other navigable
 * pane. Its events are forwarded by attaching handlers straight to the grid, and its selection
 * members read and write the grid's own selection.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    public class DataGridProxy : INavigationProxy
    {
        private readonly DataGrid grid;

        public DataGridProxy(DataGrid grid)
        {
            this.grid = grid;
        }

        public event RoutedEventHandler Loaded
        {
            add { grid.Loaded += value; }
            remove { grid.Loaded -= value; }
        }

        public event RoutedEventHandler Unloaded
        {
            add { grid.Unloaded += value; }
            remove { grid.Unloaded -= value; }
        }

        public event RoutedEventHandler GotFocus
        {
            add { grid.GotFocus += value; }
            remove { grid.GotFocus -= value; }
        }

        public object SelectedItem
        {
            get
            {
                return grid.SelectedItem;
            }
            set
            {
                grid.SelectedItem = value;
            }
        }

        public void EnsureItemSelected()
        {
            if (grid.SelectedItem == null && grid.ItemsSource != null)
            {
                // Reads through ItemsSource rather than Items and copies it to a list just to take
                // the first element. With nothing selected and a non-empty source, the first row
                // becomes selected. Unlike the other proxies, no row is focused.
                var itemsSource = grid.ItemsSource.OfType<object>().ToList();
                if (itemsSource.Count > 0)
                {
                    grid.SelectedItem = itemsSource[0];
                }
            }
        }

        public void Focus()
        {

            grid.Focus();
        }
    }   
}
