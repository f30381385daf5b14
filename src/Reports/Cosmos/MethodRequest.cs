/*
 * Groups the request aggregations recorded for one method, identified by Name, FullName and
 * TypeName from a MethodRequestsSnapshot. CreateFrom copies every snapshot request into the
 * inherited unfilteredItems. UpdateFrom later merges new snapshots in, matching through
 * RequestToSnapshotComparer, and never removes an item.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Reports.Cosmos;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Reports.Cosmos
{
    public class MethodRequest : AbstractReportSelectionItem<RequestAggregation>
    {
        public MethodRequest(FilterServiceModel filterService, ITrackingService trackingService) : base(filterService, trackingService)
        {
        }    
        
        /// <summary>
        /// The Display attributes give Name and TypeName the display names "Method" and "Type", and
        /// FullName has none.
        /// </summary>
        [Display(Name = "Method")]
        public string Name { get; set; }
        public string FullName { get; set; }
        [Display(Name = "Type")]
        public string TypeName { get; set; }

        public static MethodRequest CreateFrom(MethodRequestsSnapshot snapshot, FilterServiceModel filterService, ITrackingService trackingService)
        {
            var methodRequest = new MethodRequest(filterService, trackingService)
            {
                Name = snapshot.Name,
                FullName = snapshot.FullName,
                TypeName = snapshot.TypeName
            };
            foreach (var requestSnapshot in snapshot.Requests)
            {
                methodRequest.unfilteredItems.Add(RequestAggregation.CreateFrom(requestSnapshot));
            }
            return methodRequest;
        }

        /// <summary>
        /// The method's names are not refreshed here. Matched items get new statistics and
        /// unmatched ones are appended. The first append into an empty list also becomes the view's
        /// current item, so a row is selected.
        /// </summary>
        public void UpdateFrom(MethodRequestsSnapshot snapshot)
        {
            foreach (var operation in snapshot.Requests)
            {
                var existing = unfilteredItems
                    .Where(request => RequestToSnapshotComparer.IsSameRequest(request, operation))
                    .FirstOrDefault();

                if (existing == null)
                {
                    unfilteredItems.Add(RequestAggregation.CreateFrom(operation));
                    if (unfilteredItems.Count == 1)
                        ReportItemsCollection.View.MoveCurrentToFirst();
                    continue;
                }
                existing.UpdateFrom(operation);
            }
        }
    }
}
