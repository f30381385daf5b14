/*
 * Groups the requests sent to one collection under its name, which the Display attribute labels
 * "Collection". CreateFrom fills the inherited unfilteredItems list with one RequestAggregation
 * per snapshot request. UpdateFrom merges a later snapshot: it updates the first item that
 * IsSameRequest pairs with each request and appends new aggregations for the rest.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Reports.Cosmos;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Reports.Cosmos
{
	public class CollectionRequest : AbstractReportSelectionItem<RequestAggregation>
	{
		[Display(Name = "Collection")]
		public string Name { get; set; }

		public CollectionRequest(FilterServiceModel filterService, ITrackingService trackingService)
			: base(filterService, trackingService)
		{
		}

		public static CollectionRequest CreateFrom(CollectionRequestsSnapshot snapshot, FilterServiceModel filterService,
			ITrackingService trackingService)
		{
			var collectionRequest = new CollectionRequest(filterService, trackingService)
			{
				Name = snapshot.Name
			};
			foreach (var request in snapshot.Requests)
			{
				collectionRequest.unfilteredItems.Add(RequestAggregation.CreateFrom(request));
			}
			return collectionRequest;
		}


		public void UpdateFrom(CollectionRequestsSnapshot snapshot)
		{
			foreach (var operation in snapshot.Requests)
			{
				// ReSharper disable LoopCanBeConvertedToQuery
				var requestAggregation = unfilteredItems
					.Where(request => RequestToSnapshotComparer.IsSameRequest(request, operation))
					.FirstOrDefault();

				// No existing item matched, so the request starts its own aggregation. If it is
				// the first item, the view's current position is set to it so the list begins with
				// a selection.
				if (requestAggregation == null)
				{
					unfilteredItems.Add(RequestAggregation.CreateFrom(operation));
					if (unfilteredItems.Count == 1)
						ReportItemsCollection.View.MoveCurrentToFirst();
				}
				else
				{
					requestAggregation.UpdateFrom(operation);
				}
				// ReSharper restore LoopCanBeConvertedToQuery
			}
		}
	}
}
