/*
 * View class whose constructor just runs generated InitializeComponent.
 */
namespace HibernatingRhinos.Profiler.Client.Filtering.Filters
{
	public partial class FilterByNonDDLStatementView
	{
		public FilterByNonDDLStatementView()
		{
			InitializeComponent();
		}
	}
}
