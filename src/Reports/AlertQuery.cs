/*
 * Report entry for one alert: its title and the aggregated queries its snapshot lists. CreateFrom
 * builds the entry from a first snapshot. UpdateFrom merges later snapshots into the same list,
 * matching aggregations by their raw SQL text.
 */
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Reports
{
	public class AlertQuery : AbstractReportSelectionItem<QueryAggregation>
	{
		public string Title { get; set; }

		public AlertQuery(FilterServiceModel filterService, ITrackingService trackingService)
			: base(filterService, trackingService)
		{
		}

		public static AlertQuery CreateFrom(AlertQueriesSnapshot snapshot, FilterServiceModel filterService, ITrackingService trackingService)
		{
			var alertQuery = new AlertQuery(filterService, trackingService)
			{
				Title = snapshot.Alert.Title
			};
			foreach (var statement in snapshot.Statements)
				alertQuery.unfilteredItems.Add(QueryAggregation.CreateFrom(statement));
			return alertQuery;
		}

		public void UpdateFrom(AlertQueriesSnapshot snapshot)
		{
			foreach (var statement in snapshot.Statements)
			{
				// Matching uses exact RawSql equality, so statements whose SQL text differs at all
				// become separate aggregations.
				var queryAggregation = unfilteredItems.FirstOrDefault(item => item.RawSql == statement.RawSql);
				if (queryAggregation == null)
				{
					unfilteredItems.Add(QueryAggregation.CreateFrom(statement));
					// When this addition is the first entry in the list, the view's current item
					// moves to it, so the report opens with a selection.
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
