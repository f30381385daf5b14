/*
 * Adapts any WPF Selector, such as a ListBox, to INavigationProxy for NavigationManager,
 * forwarding its events and selection directly to the wrapped control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    public class SelectorProxy : INavigationProxy
    {
        private readonly Selector selector;

        public SelectorProxy(Selector selector)
        {
            this.selector = selector;
        }

        public event RoutedEventHandler Loaded
        {
            add { selector.Loaded += value; }
            remove { selector.Loaded -= value; }
        }

        public event RoutedEventHandler Unloaded
        {
            add { selector.Unloaded += value; }
            remove { selector.Unloaded -= value; }
        }

        public event RoutedEventHandler GotFocus
        {
            add { selector.GotFocus += value; }
            remove { selector.GotFocus -= value; }
        }

        public object SelectedItem
        {
            get
            {
                return selector.SelectedItem;
            }
            set
            {
                selector.SelectedItem = value;
            }
        }

        public void EnsureItemSelected()
        {
            
            // With no selection and at least one item, the first item is chosen, so Tab navigation
            // always has something to land on.
            if (selector.SelectedItem == null && selector.Items.Count > 0)
            {
                selector.SelectedItem = selector.Items[0];
            }
            var item = selector.SelectedItem;
            // An item may itself be a control. Otherwise its generated container is looked up,
            // which is null when no container exists yet, and in that case nothing is focused.
            var control = item as Control ?? selector.ItemContainerGenerator.ContainerFromItem(item) as Control;
            control?.Focus();
        }

        public void Focus()
        {
            selector.Focus();
        }
    }
}
