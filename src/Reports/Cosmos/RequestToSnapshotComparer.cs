/*
 * Treats an existing aggregation and a new snapshot as the same request only when the type, short
 * info, formatted info and body all compare equal.
 */
using HibernatingRhinos.Profiler.BackEnd.Reports.Cosmos;

namespace HibernatingRhinos.Profiler.Client.Reports.Cosmos
{
	public static class RequestToSnapshotComparer
	{
		public static bool IsSameRequest(RequestAggregation request, RequestAggregationSnapshot snapshot)
		{
			return
				request.RequestType == snapshot.RequestType &&
				request.ShortRequestInfo == snapshot.ShortRequestInfo &&
				request.FormattedRequestInfo == snapshot.FormattedRequestInfo &&
				request.Body == snapshot.Body;
		}
	}
}
