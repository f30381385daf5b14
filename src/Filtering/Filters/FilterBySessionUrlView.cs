/*
 * View class; its constructor just runs the generated InitializeComponent.
 */
namespace HibernatingRhinos.Profiler.Client.Filtering.Filters
{
	public partial class FilterBySessionUrlView
	{
		public FilterBySessionUrlView()
		{
			InitializeComponent();
		}
	}
}
