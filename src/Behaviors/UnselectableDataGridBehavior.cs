using System.Windows.Controls;
using System.Windows.Interactivity;

namespace HibernatingRhinos.Profiler.Client.Behaviors
{
    /// <summary>
    /// This will attach to any datagrid and make it unselectable by clearing the grids' selecteditem in case
    /// another item changes the dg selection
    /// 
    /// http://stackoverflow.com/questions/17027767/is-it-possible-to-prevent-a-wpf-datagrid-from-selecting-items-when-gaining-focus
    /// </summary>
    public class UnselectableDataGridBehavior : Behavior<DataGrid>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += IgnoreSelectionChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SelectionChanged -= IgnoreSelectionChanged;
        }

        private static void IgnoreSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is DataGrid)
            {
                ((DataGrid)sender).SelectedItem = null;
            }
        }
    }
}
