/*
 * Builds the "Queries By Table" report. On each update, incoming per-table snapshots are matched
 * to existing TableQuery items by name: matches are refreshed and unmatched snapshots are yielded
 * as new items. Both exports walk Items and each table's UnfilteredItems and write the same query
 * fields. They number queries through a local dictionary, so an aggregation that appears under
 * several tables shares one id within an export. Each export's ids are independent and start at
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Reports
{
	[Serializable]
	public class QueriesByTableModel : AbstractReportModel<TableQueriesSnapshot, TableQuery, QueryAggregation>
	{
		public QueriesByTableModel(Func<IEnumerable<TableQueriesSnapshot>> getSnapshot, FilterServiceModel filterService, ITrackingService trackingService)
			: base(getSnapshot, filterService, trackingService)
		{
			DisplayName = "Queries By Table";
		}

		/// <summary>
		/// This is a lazy iterator, so no updates or creations happen until the caller enumerates
		/// the result. Only snapshots with no matching name come back.
		/// </summary>
		protected override IEnumerable<TableQuery> UpdateExistingAndYieldNew(
			IEnumerable<TableQueriesSnapshot> snapshots)
		{
			foreach (var snapshot in snapshots)
			{
                // Each snapshot triggers a linear scan using ordinal string equality. Suppose two
                // snapshots share a name that is not yet in Items. Whether the second matches the
                // first then depends on whether the caller adds each yielded item to Items before
                // resuming the enumeration.
                var tableQuery = Items.Where(shot => shot.Name == snapshot.Name)
					.FirstOrDefault();
			    if (tableQuery == null)
			    {
			        yield return TableQuery.CreateFrom(snapshot, filterService, trackingService);
			    }
			    else
			    {
			        tableQuery.UpdateFrom(snapshot);
			    }
			}
		}

	    public override string JsonReportName
	    {
	        get { return "queriesByTable"; }
        }

        /// <summary>
        /// The query elements come from UnfilteredItems, and statement-count is that same
        /// collection's size, so the count always equals the number of query elements written.
        /// </summary>
        public override XElement ExportReportToXml()
        {
             int queryCount = 0;
            Dictionary<QueryAggregation, int > indexes = new Dictionary<QueryAggregation, int>();
            // Ids are handed out in order of first appearance across all tables. For example,
            // tables holding queries A,B and then A,C give ids 0,1,0,2.
            Func<QueryAggregation, int> getId = queryAgg =>
            {
                int value;
                if(indexes.TryGetValue(queryAgg, out value))
                    return value;
                // The post-increment stores the old counter value and the assignment returns it,
                // so the first unseen query gets 0 and the counter moves on to 1.
                return indexes[queryAgg] = queryCount++;
            };

            return new XElement(Namespace + "queries-by-table",
                Items.Select(x => new XElement(Namespace + "table",
                    new XAttribute("name", x.Name),
                    new XAttribute("statement-count", x.UnfilteredItems.Count),
                    x.UnfilteredItems.Select(q => new XElement(Namespace + "query",
                        new XAttribute("query-id",getId(q)),
                        q.Duration.ToXml(),
                        q.AverageDuration.ToXml("average-duration"),
                        new XElement(Namespace + "count", q.Count),
                        new XAttribute("is-cached", q.IsCached),
                        new XAttribute("is-ddl", q.IsDDL),
                        new XElement(Namespace + "short-sql", q.ShortSql),
                        new XElement(Namespace + "formatted-sql", q.FormattedSql)
                        )))
                    ));
        }
        
        public override Newtonsoft.Json.Linq.JContainer ExportReportToJson()
        {
            int queryCount = 0;
            Dictionary<QueryAggregation, int > indexes = new Dictionary<QueryAggregation, int>();
            Func<QueryAggregation, int> getId = queryAgg =>
            {
                int value;
                if(indexes.TryGetValue(queryAgg, out value))
                    return value;
                return indexes[queryAgg] = queryCount++;
            };

            // Mirrors the XML layout with camelCase names but has no Duration object. Its counter
            // restarts at zero, so these ids match the XML ids only when Items is unchanged
            // between the two exports.
            return new Newtonsoft.Json.Linq.JArray(
                Items.Select(x => new Newtonsoft.Json.Linq.JObject(
                    new Newtonsoft.Json.Linq.JProperty("name", x.Name),
                    new Newtonsoft.Json.Linq.JProperty("statementCount", x.UnfilteredItems.Count),
                    new Newtonsoft.Json.Linq.JProperty("queries",
                        new Newtonsoft.Json.Linq.JArray(
                            x.UnfilteredItems.Select(q => new Newtonsoft.Json.Linq.JObject(
                                new Newtonsoft.Json.Linq.JProperty("queryId", getId(q)),
                                new Newtonsoft.Json.Linq.JProperty("averageDuration", q.AverageDuration),
                                new Newtonsoft.Json.Linq.JProperty("count", q.Count),
                                new Newtonsoft.Json.Linq.JProperty("isCached", q.IsCached),
                                new Newtonsoft.Json.Linq.JProperty("isDdl", q.IsDDL),
                                new Newtonsoft.Json.Linq.JProperty("shortSql", q.ShortSql),
                                new Newtonsoft.Json.Linq.JProperty("formattedSql", q.FormattedSql)
                            ))
                        )
                    ))
                ));            
        }
        
	}
}
