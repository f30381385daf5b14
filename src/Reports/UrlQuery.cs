/*
 * Aggregates the distinct SQL statements issued for one URL. CreateFrom stores the URL and adds
 * one QueryAggregation per snapshot statement to the inherited unfilteredItems list. UpdateFrom
 * merges a newer snapshot by exact RawSql match, updating existing aggregations and appending
 * unmatched statements.
 */
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Reports
{
	public class UrlQuery : AbstractReportSelectionItem<QueryAggregation>
	{
		public UrlQuery(FilterServiceModel filterService, ITrackingService trackingService)
			: base(filterService, trackingService)
		{
		}

		public string Url { get; set; }

		public void UpdateFrom(UrlQueriesSnapshot snapshot)
		{
			foreach (var statement in snapshot.Statements)
			{
				// ReSharper disable LoopCanBeConvertedToQuery
				var queryAggregation = unfilteredItems.FirstOrDefault(item => item.RawSql == statement.RawSql);
				// A new statement is only appended here. The view's current position stays
				// unchanged, even when this is the first item.
				if (queryAggregation == null) {
					unfilteredItems.Add(QueryAggregation.CreateFrom(statement));
				}
				else
				{
					queryAggregation.UpdateFrom(statement);
				}
				// ReSharper restore LoopCanBeConvertedToQuery
			}
		}

		public static UrlQuery CreateFrom(UrlQueriesSnapshot snapshot, FilterServiceModel filterService, ITrackingService trackingService)
		{
			var urlQuery = new UrlQuery(filterService, trackingService)
			{
				Url = snapshot.Url
			};
			foreach (var statement in snapshot.Statements)
			{
				urlQuery.unfilteredItems.Add(QueryAggregation.CreateFrom(statement));
			}
			return urlQuery;
		}
	}
}
