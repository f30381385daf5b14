/*
 * Code-behind for a WPF user control; all of its layout and behaviour come from its XAML markup.
 */
using System.Windows.Controls;


namespace HibernatingRhinos.Profiler.Client.Filtering.Filters
{
	/// <summary>
	/// Interaction logic for FilterByStarredSessionsView.xaml
	/// </summary>
	public partial class FilterByStarredSessionsView : UserControl
	{
		public FilterByStarredSessionsView()
		{
			InitializeComponent();
		}
	}
}
