/*
 * Keeps one ranked list of request aggregations in step with each new set of snapshots. UpdateFrom
 * first drops the items that no snapshot still matches. It then updates the items that
 * RequestToSnapshotComparer pairs with a snapshot and appends an aggregation for each remaining
 * snapshot to the inherited unfilteredItems.
 */
using HibernatingRhinos.Profiler.BackEnd.Reports.Cosmos;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;
using HibernatingRhinos.Profiler.Client.Tracking;
using System.Collections.Generic;
using System.Linq;

namespace HibernatingRhinos.Profiler.Client.Reports.Cosmos
{
    public class ExpensiveRequests : AbstractReportSelectionItem<RequestAggregation>
    {
        public ExpensiveRequests(string name, FilterServiceModel filterService, ITrackingService trackingService) : base(filterService, trackingService)
        {
            DisplayName = name;
        }

        public void UpdateFrom(IEnumerable<RequestAggregationSnapshot> snapshots)
        {
            RemoveNoLongerPresent(snapshots);

            foreach (var snapshot in snapshots)
            {
                var existing = unfilteredItems
                    .Where(request => RequestToSnapshotComparer.IsSameRequest(request, snapshot))
                    .FirstOrDefault();

                if (existing != null)
                {
                    existing.UpdateFrom(snapshot);
                    continue;
                }
                unfilteredItems.Add(RequestAggregation.CreateFrom(snapshot));
                // The count is 1 only when the list was empty before this add, so the view selects
                // the first row as soon as one exists.
                if (unfilteredItems.Count == 1)
                {
                    ReportItemsCollection.View.MoveCurrentToFirst();
                }
            }
        }

        /// <summary>
        /// An item stays only if some snapshot has the same RequestType, ShortRequestInfo and
        /// FormattedRequestInfo, and snapshots is enumerated again for each item checked.
        /// </summary>
        private void RemoveNoLongerPresent(IEnumerable<RequestAggregationSnapshot> snapshots)
        {
            IList<RequestAggregation> toRemove = new List<RequestAggregation>();

            foreach (var request in unfilteredItems)
            {
                var match = snapshots
                    .Where(snapshot => request.RequestType == snapshot.RequestType &&
                                       request.ShortRequestInfo == snapshot.ShortRequestInfo &&
                                       request.FormattedRequestInfo == snapshot.FormattedRequestInfo)
                    .FirstOrDefault();

                if (match != null) continue;

                toRemove.Add(request);
            }

            // Removal runs as a second pass because removing from a standard .NET collection while
            // the first loop enumerates it is not allowed.
            foreach (var request in toRemove)
            {
                unfilteredItems.Remove(request);
            }
        }
    }
}
