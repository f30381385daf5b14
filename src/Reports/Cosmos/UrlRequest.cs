/*
 * One URL row and its request aggregations. CreateFrom adds one aggregation per snapshot request
 * without merging duplicates. UpdateFrom matches each later request with IsSameRequest and either
 * updates the match or adds a new aggregation.
 */
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Reports.Cosmos;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Reports.Cosmos
{
	public class UrlRequest : AbstractReportSelectionItem<RequestAggregation>
	{

		public string Url
		{
			get; set;
		}

		public UrlRequest(FilterServiceModel filterService, ITrackingService trackingService)
			: base(filterService, trackingService)
		{ }

		public void UpdateFrom(UrlRequestsSnapshot snapshot)
		{
			foreach (var operation in snapshot.Requests)
			{
				var target = unfilteredItems.Where(request => RequestToSnapshotComparer.IsSameRequest(request, operation))
					.FirstOrDefault();
				if (target == null)
				{
					unfilteredItems.Add(RequestAggregation.CreateFrom(operation));

					// When the first entry lands in an empty list, the view's current item is set
					// to it, so the row has a selection. Later additions leave the current entry
					// unchanged.
					if (unfilteredItems.Count == 1)
						ReportItemsCollection.View.MoveCurrentToFirst();
				}
				else
				{
					target.UpdateFrom(operation);
				}
			}
		}

		public static UrlRequest CreateFrom(UrlRequestsSnapshot snapshot, FilterServiceModel filterService, ITrackingService trackingService)
		{
			var result = new UrlRequest(filterService, trackingService)
			{
				Url = snapshot.Url
			};
			foreach (var operation in snapshot.Requests)
			{
				result.unfilteredItems.Add(RequestAggregation.CreateFrom(operation));
			}
			return result;
		}
	}

}
