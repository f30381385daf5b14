/*
 * Adapts a TabControl to INavigationProxy for NavigationManager. Events and selection are
 * forwarded to the control, and EnsureItemSelected makes sure a tab is chosen and focused.
 */
using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    public class TabControlProxy : INavigationProxy
    {
        private readonly TabControl tabControl;

        public TabControlProxy(TabControl tabControl)
        {
            this.tabControl = tabControl;
        }

        public event RoutedEventHandler Loaded
        {
            add { tabControl.Loaded += value; }
            remove { tabControl.Loaded -= value; }
        }

        public event RoutedEventHandler Unloaded
        {
            add { tabControl.Unloaded += value; }
            remove { tabControl.Unloaded -= value; }
        }

        public event RoutedEventHandler GotFocus
        {
            add { tabControl.GotFocus += value; }
            remove { tabControl.GotFocus -= value; }
        }

        public object SelectedItem
        {
            get
            {
                return tabControl.SelectedItem;
            }
            set
            {
                tabControl.SelectedItem = value;
            }
        }

        public void EnsureItemSelected()
        {
            
            // With no tab selected and at least one present, the first tab is chosen, so focusing
            // this pane always lands on a tab.
            if(tabControl.SelectedItem==null && tabControl.Items.Count > 0)
            {
                tabControl.SelectedItem = tabControl.Items[0];
            }
            var item = tabControl.SelectedItem;
            // A selected item declared as a TabItem is a Control itself. For data items, the
            // generated TabItem container is looked up instead, and nothing is focused if it does
            // not exist yet.
            var control = item as Control ?? tabControl.ItemContainerGenerator.ContainerFromItem(item) as Control;
            control?.Focus();
        }

        public void Focus()
        {
            tabControl.Focus();
        }
    }
}
