/*
 * View class; its constructor only calls the generated InitializeComponent.
 */
namespace HibernatingRhinos.Profiler.Client.Filtering.Filters
{
	public partial class FilterByDurationView
	{
		public FilterByDurationView()
		{
			InitializeComponent();
		}
	}
}
