/*
 * WPF user control code-behind; constructing it only loads the visual tree and bindings declared
 * in its XAML markup.
 */
using System.Windows.Controls;


namespace HibernatingRhinos.Profiler.Client.Filtering.Filters
{
	/// <summary>
	/// Interaction logic for FilterBySessionWithStatementsCountGreaterThanView.xaml
	/// </summary>
	public partial class FilterBySessionWithStatementsCountGreaterThanView : UserControl
	{
		public FilterBySessionWithStatementsCountGreaterThanView()
		{
			InitializeComponent();
		}
	}
}
