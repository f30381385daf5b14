/*
 * Builds the per-consistency-level operations report. Snapshots are grouped by their
 * ConsistencyLevel value, merged into the report's Items and then exported as XML or JSON. The
 * base report model supplies Items, the snapshot source, the filter and tracking services, and the
 * XML Namespace. UpdateExistingAndYieldNew creates rows for levels not yet present and refreshes
 * the rest. Both exports walk Items and then each row's UnfilteredItems, giving each distinct
 * operation aggregation an id in order of first appearance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.BackEnd.Reports.Cosmos;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;
using HibernatingRhinos.Profiler.Client.Tracking;
using Newtonsoft.Json.Linq;

namespace HibernatingRhinos.Profiler.Client.Reports.Cosmos
{
    public class RequestsByConsistencyLevelModel : AbstractReportModel<ConsistencyLevelRequestSnapshot, ConsistencyLevelRequest, RequestAggregation>
    {
        public RequestsByConsistencyLevelModel(Func<IEnumerable<ConsistencyLevelRequestSnapshot>> getSnapshot, FilterServiceModel filterService, ITrackingService trackingService)
            : base(getSnapshot, filterService, trackingService)
        {
            DisplayName = "Operations By Consistency Level";
        }

        /// <summary>
        /// This is a lazy iterator, so nothing is matched or updated until the caller enumerates
        /// it. A snapshot whose level has no row yields a new row built with the shared filter and
        /// tracking services. A snapshot whose level already has a row updates that row in place
        /// and yields nothing.
        /// </summary>
        protected override IEnumerable<ConsistencyLevelRequest> UpdateExistingAndYieldNew(IEnumerable<ConsistencyLevelRequestSnapshot> snapshots)
        {
            foreach (var snapshot in snapshots)
            {
                // Rows are matched with == on ConsistencyLevel, scanning Items once per snapshot
                // and taking the first equal row.
                var consistencyLevelRequest = Items.Where(shot => shot.ConsistencyLevel == snapshot.ConsistencyLevel).FirstOrDefault();
                if (consistencyLevelRequest == null)
                {
                    yield return ConsistencyLevelRequest.CreateFrom(snapshot, filterService, trackingService);
                    continue;
                }
                consistencyLevelRequest.UpdateFrom(snapshot);
            }
        }

        public override string JsonReportName => "operationsByConsistencyLevel";
        /// <summary>
        /// Both the element name and the attribute use consistency-level. The operation count is
        /// taken from UnfilteredItems rather than from the filtered view.
        /// </summary>
        public override XElement ExportReportToXml()
        {
            var queryCount = 0;

            var indexes = new Dictionary<RequestAggregation, int>();

            Func<RequestAggregation, int> getId = (queryAgg) =>
            {
                if (indexes.TryGetValue(queryAgg, out var result))
                {
                    return result;
                }

                // Ids are sequential from 0 by first request, and a repeated aggregation reuses
                // its id. For example, level L1 with A and B gives 0 and 1; level L2 with B and C
                // gives 1 and 2.
                indexes[queryAgg] = result = queryCount++;
                return result;
            };
            return new XElement(Namespace + "operations-by-consistency-level",
                        from x in Items
                        select new XElement(Namespace + "consistency-level",
                            new XAttribute("consistency-level", x.ConsistencyLevel),
                            new XAttribute("operation-count", x.UnfilteredItems.Count),
                            from q in x.UnfilteredItems
                            select new XElement(Namespace + "operation",
                                new XAttribute("operation-id", getId(q)),
                                q.AverageDuration.ToXml("average-duration"),
                                q.AverageRequestCharge.ToXml("average-request-charge"),
                                new XElement(Namespace + "count", q.Count),
                                new XElement(Namespace + "short-operation-info", q.ShortRequestInfo),
                                new XElement(Namespace + "formatted-operation-info", q.FormattedRequestInfo)
                            )
                        )
                    );
        }

        /// <summary>
        /// Here the level is written under the key isolationLevel, and each operation also carries
        /// operationType from RequestType. The count key and the list key come from
        /// Profile.Current.Translate, and ids restart at 0 per call.
        /// </summary>
        public override JContainer ExportReportToJson()
        {
            var queryCount = 0;

            var indexes = new Dictionary<RequestAggregation, int>();

            Func<RequestAggregation, int> getId = (queryAgg) =>
            {
                if (indexes.TryGetValue(queryAgg, out var result))
                {
                    return result;
                }

                indexes[queryAgg] = result = queryCount++;
                return result;
            };
            return new JArray(
                        from x in Items
                        select new JObject(
                            new JProperty("isolationLevel", x.ConsistencyLevel),
                            new JProperty(Profile.Current.Translate("[[statementCount]]", capitalized: false), x.UnfilteredItems.Count),
                            new JProperty(Profile.Current.Translate("[[queries]]", capitalized: false),
                                new JArray(
                                    from q in x.UnfilteredItems
                                    select new JObject(
                                        new JProperty("queryId", getId(q)),
                                        new JProperty("averageDuration", q.AverageDuration),
                                        new JProperty("averageRequestCharge", q.AverageRequestCharge),
                                        new JProperty("operationType", q.RequestType.ToString()),
                                        new JProperty("count", q.Count),
                                        new JProperty(Profile.Current.Translate("[[shortSql]]", capitalized: false), q.ShortRequestInfo),
                                        new JProperty(Profile.Current.Translate("[[formattedSql]]", capitalized: false), q.FormattedRequestInfo)
                                    )
                                )
                            )
                        )
                    );
        }
    }
}
