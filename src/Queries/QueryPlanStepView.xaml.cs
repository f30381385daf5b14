/*
 * Code-behind for the step view; Model casts the DataContext to the step model it displays.
 */
namespace HibernatingRhinos.Profiler.Client.Queries
{
	using System.Windows.Controls;

	public partial class QueryPlanStepView : UserControl
	{
		public QueryPlanStepView()
		{
			InitializeComponent();
		}

		public QueryPlanStepModel Model
		{
			get { return (QueryPlanStepModel) DataContext; }
		}
	}
}
