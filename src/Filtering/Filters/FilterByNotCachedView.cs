/*
 * View class; constructor does nothing beyond generated InitializeComponent.
 */
namespace HibernatingRhinos.Profiler.Client.Filtering.Filters
{
	public partial class FilterByNotCachedView
	{
		public FilterByNotCachedView()
		{
			InitializeComponent();
		}
	}
}
