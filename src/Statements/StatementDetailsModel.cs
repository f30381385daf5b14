/*
 * The details tab of the selected statement: its text, parameters and row counts, and from there
 * the rows and the plan of the statement run again on the user's database.
 */
using HibernatingRhinos.Profiler.Client.Controls;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Queries;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Statements
{
	public class StatementDetailsModel : ScreenWithoutViewCache, IStatementSummaryScreen
	{
		private readonly ITrackingService trackingService;
		private IStatementModel statement;

		public StatementDetailsModel(ITrackingService trackingService)
		{
			this.trackingService = trackingService;
			DisplayName = "DETAILS";
		}

		public IStatementModel Statement
		{
			get { return statement; }
			private set
			{
				statement = value;
				NotifyOfPropertyChange(() => Statement);
			}
		}

		public void UpdateStatement(IStatementModel model)
		{
			Statement = model;
		}

		public void Clear()
		{
			Statement = null;
		}

		public void ShowQueryResults()
		{
			var results = new QueryResultsModel((StatementModel)Statement, trackingService);
			if (results.GetQueryResults())
				Dialog.Show(results);
		}

		public void ShowQueryPlan()
		{
			new QueryPlanModel(Statement).Query();
		}
	}
}
