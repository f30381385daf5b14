/*
 * Names a Cosmos DB operation for the list of ignored alerts: a query by its text, any other
 * operation by what it did to which resource.
 */
using HibernatingRhinos.Profiler.Appender.CosmosDB.Integration;

namespace HibernatingRhinos.Profiler.BackEnd
{
	public static class CosmosOperationProcessor
	{
		public static string GetOperationForIgnoredAlert(CosmosOperationType operationType, CosmosResourceType resourceType, string resourceAddress, string itemId, string rawSql)
		{
			if (operationType == CosmosOperationType.Query)
				return rawSql;
			return operationType + " " + resourceType + " " + resourceAddress + (string.IsNullOrEmpty(itemId) ? "" : " " + itemId);
		}
	}
}
