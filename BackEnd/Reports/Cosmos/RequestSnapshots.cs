/*
 * The rows of the Cosmos DB reports: operations aggregated by type, request and body, alone or
 * within a group (a URL, a calling method, a container, a consistency level, an alert).
 */
using System.Collections.Generic;
using HibernatingRhinos.Profiler.Appender.CosmosDB.Integration;

namespace HibernatingRhinos.Profiler.BackEnd.Reports.Cosmos
{
	public class RequestAggregationSnapshot
	{
		public CosmosOperationType RequestType { get; set; }
		public string ShortRequestInfo { get; set; }
		public string FormattedRequestInfo { get; set; }
		public string Body { get; set; }
		public int Count { get; set; }
		public double? AverageDuration { get; set; }
		public double? AverageRequestCharge { get; set; }
		public RelatedSessionSpecification[] RelatedSessions { get; set; }
	}

	public class UrlRequestsSnapshot
	{
		public string Url { get; set; }
		public IEnumerable<RequestAggregationSnapshot> Requests { get; set; }
	}

	public class MethodRequestsSnapshot
	{
		public string Name { get; set; }
		public string TypeName { get; set; }
		public string FullName { get; set; }
		public IEnumerable<RequestAggregationSnapshot> Requests { get; set; }
	}

	public class CollectionRequestsSnapshot
	{
		public string Name { get; set; }
		public IEnumerable<RequestAggregationSnapshot> Requests { get; set; }
	}

	public class ConsistencyLevelRequestSnapshot
	{
		public string ConsistencyLevel { get; set; }
		/// <summary>
		/// The first session whose operations asked for this consistency level.
		/// </summary>
		public string SessionId { get; set; }
		public IEnumerable<RequestAggregationSnapshot> Requests { get; set; }
	}

	public class AlertRequestsSnapshot
	{
		public AlertInformation Alert { get; set; }
		public IEnumerable<RequestAggregationSnapshot> Requests { get; set; }
	}

	public class ExpensiveRequestsSnapshot
	{
		public IEnumerable<RequestAggregationSnapshot> ExpensiveRequestsByDuration { get; set; }
		public IEnumerable<RequestAggregationSnapshot> ExpensiveRequestsByRequestCharge { get; set; }
	}
}
