/*
 * The details tab of the selected statement: its text, parameters and row counts.
 */
using HibernatingRhinos.Profiler.Client.Infrastructure;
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
	}
}
