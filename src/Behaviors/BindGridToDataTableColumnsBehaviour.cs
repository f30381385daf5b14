/*
 * Rebuilds a DataGrid's columns from a DataTable, one text column per table column, each time the
 * table is replaced or the behaviour is attached.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;

namespace HibernatingRhinos.Profiler.Client.Behaviors
{
	public class BindGridToDataTableColumnsBehaviour : Behavior<DataGrid>
	{
		public static readonly DependencyProperty DataTableProperty =
			DependencyProperty.Register("DataTable", typeof(DataTable), typeof(BindGridToDataTableColumnsBehaviour),
				new PropertyMetadata(null, HandlePropertyChanged));

		public DataTable DataTable
		{
			get { return (DataTable)GetValue(DataTableProperty); }
			set { SetValue(DataTableProperty, value); }
		}

		/// <summary>
		/// Runs on every change of DataTable. Before the behaviour is attached, this does nothing,
		/// and OnAttached builds the columns later.
		/// </summary>
		static void HandlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((BindGridToDataTableColumnsBehaviour)d).UpdateColumns();
		}

		void UpdateColumns()
		{
			// A null table leaves the current columns in place. An empty table clears every
			// column.
			if (AssociatedObject == null || DataTable == null)
				return;
			AssociatedObject.Columns.Clear();
			for (int i = 0; i < DataTable.Columns.Count; i++)
			{
				AssociatedObject.Columns.Add(new DataGridTextColumn
				{
					Header = DataTable.Columns[i].ColumnName,
					Binding = new Binding($"ItemArray[{i}]")
				});
			}
		}

		protected override void OnAttached()
		{
			UpdateColumns();
		}
	}
}
