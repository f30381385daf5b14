/*
 * Report entry for one isolation level and the aggregated queries its snapshot lists under it.
 * CreateFrom fills the list from a first snapshot. UpdateFrom adds unseen queries and refreshes
 * known ones, matching them by raw SQL text.
 */
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Reports
{
	public class IsolationLevelQuery : AbstractReportSelectionItem<QueryAggregation>
	{
		public IsolationLevelQuery(FilterServiceModel filterService, ITrackingService trackingService)
			: base(filterService, trackingService)
		{
		}

		public string IsolationLevel { get; set; }

		public static IsolationLevelQuery CreateFrom(IsolationLevelQueriesSnapshot snapshot, FilterServiceModel filterService, ITrackingService trackingService)
		{
			var isolationLevelQuery = new IsolationLevelQuery(filterService, trackingService)
			{
				IsolationLevel = snapshot.IsolationLevel
			};
			foreach (var statement in snapshot.Statements)
				isolationLevelQuery.unfilteredItems.Add(QueryAggregation.CreateFrom(statement));
			return isolationLevelQuery;
		}

		public void UpdateFrom(IsolationLevelQueriesSnapshot snapshot)
		{
			foreach (var statement in snapshot.Statements)
			{
				// An aggregation is new when no existing one has exactly the same RawSql. Unlike
				// the alert and method entries, adding the first item here does not move the
				// view's current item.
				var queryAggregation = unfilteredItems.FirstOrDefault(item => item.RawSql == statement.RawSql);
				if (queryAggregation == null)
					unfilteredItems.Add(QueryAggregation.CreateFrom(statement));
				else
					queryAggregation.UpdateFrom(statement);
			}
		}
	}
}
