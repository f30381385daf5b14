/*
 * View class whose constructor only calls generated InitializeComponent.
 */
namespace HibernatingRhinos.Profiler.Client.Filtering.Filters
{
	public partial class FilterByNotTransactionView
	{
		public FilterByNotTransactionView()
		{
			InitializeComponent();
		}
	}
}
