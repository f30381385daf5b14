/*
 * Code-behind for a WPF user control that does nothing beyond building its XAML-declared content
 * on construction.
 */
using System.Windows.Controls;


namespace HibernatingRhinos.Profiler.Client.Filtering.Filters
{
	/// <summary>
	/// Interaction logic for FilterBySessionWithStatementsView.xaml
	/// </summary>
	public partial class FilterBySessionWithStatementsView : UserControl
	{
		public FilterBySessionWithStatementsView()
		{
			InitializeComponent();
		}
	}
}
