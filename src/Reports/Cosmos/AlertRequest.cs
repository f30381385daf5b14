/*
 * Keeps the requests tied to one alert, built from an alert snapshot and then merged with later
 * snapshots of it. CreateFrom copies the alert's title and severity and wraps each snapshot
 * request as a RequestAggregation in the inherited unfilteredItems list. UpdateFrom walks a newer
 * snapshot, updates the first item that RequestToSnapshotComparer.IsSameRequest pairs with each
 * request, and appends an aggregation for any request left unmatched.
 */
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Reports.Cosmos;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Reports.Cosmos
{
	public class AlertRequest : AbstractReportSelectionItem<RequestAggregation>
	{
		public string Title { get; set; }
		public Severity Severity { get; set; }

		public AlertRequest(FilterServiceModel filterService, ITrackingService trackingService)
			: base(filterService, trackingService)
		{
		}

		public static AlertRequest CreateFrom(AlertRequestsSnapshot snapshot, FilterServiceModel filterService,
			ITrackingService trackingService)
		{
			var alertRequest = new AlertRequest(filterService, trackingService)
			{
				Title = snapshot.Alert.Title,
				Severity = snapshot.Alert.Severity
			};
			alertRequest.unfilteredItems.AddRange(
				from request in snapshot.Requests
				select RequestAggregation.CreateFrom(request)
			);
			return alertRequest;
		}

		/// <summary>
		/// Drops the "[[" and "]]" markers, so a title of "Use [[Include]]" reads "Use Include".
		/// </summary>
		public string AlertTitle => Title.Replace("[[", "").Replace("]]", "");

		public void UpdateFrom(AlertRequestsSnapshot snapshot)
		{
			foreach (var operation in snapshot.Requests)
			{
				// ReSharper disable LoopCanBeConvertedToQuery
				var requestAggregation = unfilteredItems
					.Where(request => RequestToSnapshotComparer.IsSameRequest(request, operation))
					.FirstOrDefault();

				if (requestAggregation == null)
				{
					unfilteredItems.Add(RequestAggregation.CreateFrom(operation));
					// Only the item that fills an empty list moves the view's current position
					// onto it; later additions leave the selection alone.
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
