/*
 * Groups profiled queries by the transaction isolation level they ran under and exports that
 * grouping as XML or JSON. UpdateExistingAndYieldNew pairs each incoming snapshot with the
 * existing IsolationLevelQuery that has an equal IsolationLevel. It updates that item, or yields a
 * newly created one when no item matches. The exports read Items and each item's UnfilteredItems,
 * and give query ids from a dictionary that lives only for one export call. Within one document,
 * an aggregation that appears under more than one isolation level keeps a single id.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;
using HibernatingRhinos.Profiler.Client.Tracking;
using System;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace HibernatingRhinos.Profiler.Client.Reports
{

    public class QueriesByIsolationLevelModel : AbstractReportModel<IsolationLevelQueriesSnapshot, IsolationLevelQuery, QueryAggregation>
    {
        /// <summary>
        /// Sets up the base model with its snapshot source and services; the filter and tracking
        /// services are passed on to every IsolationLevelQuery this model creates.
        /// </summary>
        public QueriesByIsolationLevelModel(Func<IEnumerable<IsolationLevelQueriesSnapshot>> getSnapshot, FilterServiceModel filterService, ITrackingService trackingService)
            : base(getSnapshot, filterService, trackingService)
        {
            DisplayName = "Queries By Isolation Level";
        }

        /// <summary>
        /// Yields only the snapshots that have no matching item, and updates matches as a side
        /// effect of enumeration. An un-enumerated result therefore changes nothing.
        /// </summary>
        protected override IEnumerable<IsolationLevelQuery> UpdateExistingAndYieldNew(IEnumerable<IsolationLevelQueriesSnapshot> snapshots)
        {
            foreach (var snapshot in snapshots)
            {
                // Compares the levels with == and takes the first equal item, or null. Null sends
                // the snapshot down the create path.
                var isolationLevel = (Items.Where(shot => shot.IsolationLevel == snapshot.IsolationLevel)).FirstOrDefault();
                if (isolationLevel == null)
                    yield return IsolationLevelQuery.CreateFrom(snapshot, filterService,trackingService);
                else
                    isolationLevel.UpdateFrom(snapshot);
            }
        }

        public override XElement ExportReportToXml()
        {
            //query-id is per report, so let us save around that
            var queryCount = 0;
            // Per-call map from aggregation to id, so ids are meaningful only within the document
            // this call returns.
            var indexes = new Dictionary<QueryAggregation, int>();
            Func<QueryAggregation, int> getId = (queryAgg) =>
            {
                int id;
                if (indexes.TryGetValue(queryAgg, out id))
                {
                    return id;
                }
                // Post-increment gives the ids 0, 1, 2 in the order new aggregations are met. An
                // aggregation already in the map keeps its earlier id and does not consume a
                // number.
                indexes[queryAgg] = id = queryCount++;
                return id;
            };
            // Building the XElement forces the nested LINQ queries immediately, so the ids are
            // fixed in the order items and queries are written. Each isolation-level element
            // records the level as an attribute, together with the count of unfiltered queries
            // listed beneath it.
            return new XElement(Namespace + "queries-by-isolation-level",
                                from x in Items
                                select new XElement(Namespace + "isolation-level",
                                                    new XAttribute("isolation-level", x.IsolationLevel),
                                                    new XAttribute("statement-count", x.UnfilteredItems.Count),
                                                    from q in x.UnfilteredItems
                                                    select new XElement(Namespace + "query",
                                            new XAttribute("query-id", getId(q)),
                                            q.Duration.ToXml(),
                                            q.AverageDuration.ToXml("average-duration"),
                                            new XElement(Namespace + "count", q.Count),
                                            new XAttribute("is-cached", q.IsCached),
                                            new XAttribute("is-ddl", q.IsDDL),
                                            new XElement(Namespace + "short-sql", q.ShortSql),
                                            new XElement(Namespace + "formatted-sql", q.FormattedSql)
                                                                       )));
        }

        public override JContainer ExportReportToJson()
        {
            //query-id is per report, so let us save around that
            var queryCount = 0;
            // Separate counter from the XML export; each call numbers from zero.
            var indexes = new Dictionary<QueryAggregation, int>();
            Func<QueryAggregation, int> getId = (queryAgg) =>
            {
                int id;
                if (indexes.TryGetValue(queryAgg, out id))
                {
                    return id;
                }
                indexes[queryAgg] = id = queryCount++;
                return id;
            };
            // Produces an array with one object per isolation level. Each object holds that
            // level's queries as a nested array, with the same fields as the XML except Duration.
            return new JArray(
                from x in Items
                select new JObject(
                    new JProperty("isolationLevel", x.IsolationLevel),
                    new JProperty("statementCount", x.UnfilteredItems.Count),
                    new JProperty("queries", new JArray(
                        from q in x.UnfilteredItems
                        select new JObject(
                            new JProperty("queryId", getId(q)),
                            new JProperty("averageDuration", q.AverageDuration),
                            new JProperty("count", q.Count),
                            new JProperty("isCached", q.IsCached),
                            new JProperty("isDdl", q.IsDDL),
                            new JProperty("shortSql", q.ShortSql),
                            new JProperty("formattedSql", q.FormattedSql)
                        )))
                ));
        }

        /// <summary>
        /// Fixed name this report gives for its JSON export.
        /// </summary>
        public override string JsonReportName => "queriesByIsolationLevel";
    }
}
