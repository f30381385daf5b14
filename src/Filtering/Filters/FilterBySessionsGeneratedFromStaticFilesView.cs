/*
 * View class whose constructor only calls the generated InitializeComponent.
 */
namespace HibernatingRhinos.Profiler.Client.Filtering.Filters
{
	public partial class FilterBySessionsGeneratedFromStaticFilesView
	{
        public FilterBySessionsGeneratedFromStaticFilesView()
		{
			InitializeComponent();
		}
	}
}
