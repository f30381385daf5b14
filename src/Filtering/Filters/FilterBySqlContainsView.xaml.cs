/*
 * WPF user control code-behind whose constructor only builds the content declared in its XAML
 * file.
 */
using System.Windows.Controls;


namespace HibernatingRhinos.Profiler.Client.Filtering.Filters
{
	/// <summary>
	/// Interaction logic for FilterBySqlContainsView.xaml
	/// </summary>
	public partial class FilterBySqlContainsView : UserControl
	{
		public FilterBySqlContainsView()
		{
			InitializeComponent();
		}
	}
}
