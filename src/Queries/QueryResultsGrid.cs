/*
 * Code-behind for a results grid whose handlers select all rows or copy the selection with or
 * without column headers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HibernatingRhinos.Profiler.Client.Queries
{
	public partial class QueryResultsGrid : UserControl
	{
		public QueryResultsGrid()
		{
			InitializeComponent();
		}

		private void SelectAll(object sender, RoutedEventArgs e)
		{
			ResultsGrid.SelectAll();
		}

		private void Copy(object sender, RoutedEventArgs e)
		{
			Copy(DataGridClipboardCopyMode.ExcludeHeader);
		}

		private void CopyWithHeaders(object sender, RoutedEventArgs e)
		{
			Copy(DataGridClipboardCopyMode.IncludeHeader);
		}

		/// <summary>
		/// Swaps in the requested ClipboardCopyMode, runs the standard Copy command on the grid,
		/// then restores the earlier mode so other copies keep it.
		/// </summary>
		private void Copy(DataGridClipboardCopyMode headersMode)
		{
			var mode = ResultsGrid.ClipboardCopyMode;
			ResultsGrid.ClipboardCopyMode = headersMode;
			ApplicationCommands.Copy.Execute(null, ResultsGrid);
			ResultsGrid.ClipboardCopyMode = mode;
		}
	}
}
