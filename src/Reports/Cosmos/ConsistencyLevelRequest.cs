/*
 * Keeps the request aggregations recorded under one consistency level and session. CreateFrom
 * copies the level, the session id and every snapshot request into the inherited unfilteredItems.
 * UpdateFrom then merges each later snapshot into that list and never removes anything.
 */
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Reports.Cosmos;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Reports.Cosmos
{
    public class ConsistencyLevelRequest : AbstractReportSelectionItem<RequestAggregation>
    {
        public ConsistencyLevelRequest(FilterServiceModel filterService, ITrackingService trackingService) : base(filterService, trackingService)
        {
        }

        public string ConsistencyLevel { get; set; }
        public string SessionId { get; set; }

        /// <summary>
        /// Matches only on FormattedRequestInfo, and ConsistencyLevel and SessionId are not
        /// refreshed here. The lookup runs against the list as it grows, so two snapshot entries
        /// with the same text that are not yet present produce one added item, which the second
        /// entry then updates.
        /// </summary>
        public void UpdateFrom(ConsistencyLevelRequestSnapshot snapshot)
        {
            foreach (var statement in snapshot.Requests)
            {
                var aggregation = unfilteredItems
                    .Where(item => item.FormattedRequestInfo == statement.FormattedRequestInfo)
                    .FirstOrDefault();

                if (aggregation == null) // new statement?
                {
                    unfilteredItems.Add(RequestAggregation.CreateFrom(statement));
                    continue;
                }
                aggregation.UpdateFrom(statement);
            }
        }

        public static ConsistencyLevelRequest CreateFrom(ConsistencyLevelRequestSnapshot snapshot, FilterServiceModel filterService, ITrackingService trackingService)
        {
            var consistencyLevelRequest = new ConsistencyLevelRequest(filterService, trackingService)
            {
                ConsistencyLevel = snapshot.ConsistencyLevel,
                SessionId = snapshot.SessionId
            };
            foreach (var requestSnapshot in snapshot.Requests)
            {
                consistencyLevelRequest.unfilteredItems.Add(RequestAggregation.CreateFrom(requestSnapshot));
            }
            return consistencyLevelRequest;

        }
    }
}
