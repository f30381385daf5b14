/*
 * Collects the distinct SQL statements run against one table, labelled "Table" by its Display
 * attribute. CreateFrom turns each snapshot statement into a QueryAggregation in the inherited
 * unfilteredItems list. UpdateFrom merges a newer snapshot keyed on RawSql: statements whose raw
 * text matches exactly update one aggregation, and any other text adds a new one.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Reports
{
	public class TableQuery : AbstractReportSelectionItem<QueryAggregation>
	{
		[Display(Name = "Table")]
		public string Name { get; set; }

		public TableQuery(FilterServiceModel filterService, ITrackingService trackingService)
			: base(filterService, trackingService)
		{
		}

		public static TableQuery CreateFrom(TableQueriesSnapshot snapshot, FilterServiceModel filterService, ITrackingService trackingService)
		{
			var tableQuery = new TableQuery(filterService, trackingService)
			{
				Name = snapshot.Name
			};
			foreach (var statement in snapshot.Statements)
			{
				tableQuery.unfilteredItems.Add(QueryAggregation.CreateFrom(statement));
			}
			return tableQuery;
		}


		public void UpdateFrom(TableQueriesSnapshot snapshot)
		{
			foreach (var statement in snapshot.Statements)
			{
				// ReSharper disable LoopCanBeConvertedToQuery
				var queryAggregation = unfilteredItems.Where(item => item.RawSql == statement.RawSql).FirstOrDefault();
				if (queryAggregation == null)
				{
					unfilteredItems.Add(QueryAggregation.CreateFrom(statement));
					if (unfilteredItems.Count == 1)
						ReportItemsCollection.View.MoveCurrentToFirst();
				}
				else
				{
					queryAggregation.UpdateFrom(statement);
				}
				// ReSharper restore LoopCanBeConvertedToQuery
			}
		}
	}
}
