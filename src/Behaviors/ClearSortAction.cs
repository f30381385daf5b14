/*
 * Clears sorting from the DataGrid that owns the target column header, and removes the header's
 * sort arrow.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interactivity;
using HibernatingRhinos.Profiler.Client.Infrastructure;

namespace HibernatingRhinos.Profiler.Client.Behaviors
{
	public class ClearSortAction : TargetedTriggerAction<DataGridColumnHeader>
	{
		protected override void Invoke(object parameter)
		{
			ClearSortDescriptions();
			// The arrow is cleared even when no grid or view was found.
			Target.Column.SortDirection = null;
		}

		void ClearSortDescriptions()
		{
			var dataGrid = VisualTreeHelper.GetAncestor<DataGrid>(Target);
			if (dataGrid == null)
				return;

			// A source that is already a collection view is used directly; any other source gets
			// its default view, which is what the grid sorts.
			var items = dataGrid.ItemsSource is ICollectionView
				            ? dataGrid.ItemsSource as ICollectionView
				            : CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);

			if (items == null)
				return;

			items.SortDescriptions.Clear();
		}
	}
}
