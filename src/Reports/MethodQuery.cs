/*
 * Report entry for one method, keyed by its full name, with the aggregated queries its snapshot
 * lists. CreateFrom builds it from a first snapshot. UpdateFrom merges later snapshots, matching
 * aggregations by their raw SQL text.
 */
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Reports
{
	public class MethodQuery : AbstractReportSelectionItem<QueryAggregation>
	{
		public string FullName { get; set; }

		public MethodQuery(FilterServiceModel filterService, ITrackingService trackingService)
			: base(filterService, trackingService)
		{
		}

		public static MethodQuery CreateFrom(MethodQueriesSnapshot snapshot, FilterServiceModel filterService, ITrackingService trackingService)
		{
			var methodQuery = new MethodQuery(filterService, trackingService)
			{
				FullName = snapshot.FullName
			};
			foreach (var statement in snapshot.Statements)
				methodQuery.unfilteredItems.Add(QueryAggregation.CreateFrom(statement));
			return methodQuery;
		}

		public void UpdateFrom(MethodQueriesSnapshot snapshot)
		{
			foreach (var statement in snapshot.Statements)
			{
				// Exact RawSql equality decides the match, so any difference in the SQL text
				// creates a new aggregation.
				var queryAggregation = unfilteredItems.FirstOrDefault(item => item.RawSql == statement.RawSql);
				if (queryAggregation == null)
				{
					unfilteredItems.Add(QueryAggregation.CreateFrom(statement));
					// Adding the first item into an empty list moves the view's current item to
					// it, so the report starts with a selection.
					if (unfilteredItems.Count == 1)
						ReportItemsCollection.View.MoveCurrentToFirst();
				}
				else
				{
					queryAggregation.UpdateFrom(statement);
				}
			}
		}
	}
}
