/*
 * View class whose constructor only runs generated InitializeComponent.
 */
namespace HibernatingRhinos.Profiler.Client.Filtering.Filters
{
	public partial class FilterByAlertView
	{
		public FilterByAlertView()
		{
			InitializeComponent();
		}
    }
}
