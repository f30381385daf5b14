/*
 * A Cosmos DB operation as the client shows it: the statement fields plus what the appender
 * reported of the request and its response.
 */
using System;
using System.Net;
using HibernatingRhinos.Profiler.Appender.CosmosDB.Integration;

namespace HibernatingRhinos.Profiler.BackEnd.Bridge.Cosmos
{
	[Serializable]
	public class CosmosRequestOperationSnapshot : StatementSnapshot
	{
		public CosmosOperationType OperationType { get; set; }
		public CosmosResourceType ResourceType { get; set; }
		public CosmosProtocol Protocol { get; set; }
		public string ItemId { get; set; }
		public string ResourceAddress { get; set; }
		public string DatabaseName { get; set; }
		public string CollectionName { get; set; }
		public HttpStatusCode StatusCode { get; set; }
		public string Body { get; set; }
		public bool IsBatchOperation { get; set; }
		public CosmosRequestHeaders RequestHeaders { get; set; }
		public CosmosResponseHeaders ResponseHeaders { get; set; }
		public CosmosClientDiagnosticStatistics ClientDiagnosticStatistics { get; set; }
		public double? RequestCharge { get; set; }
	}
}
