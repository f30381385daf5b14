/*
 * The overall usage report: what all the sessions the backend holds add up to.
 */
using System.Collections.Generic;

namespace HibernatingRhinos.Profiler.BackEnd
{
	public class OverallUsageSnapshot
	{
		public IAggregatedAlertSnapshot[] AggregatedAlerts { get; set; }
		/// <summary>
		/// By entity name: the entities of that name loaded in all sessions, and per session.
		/// </summary>
		public IDictionary<string, TotalAndAverage> AggregatedEntities { get; set; }
		public double AverageEntitiesLoadedPerSession { get; set; }
		/// <summary>
		/// Null when no statement reported its row count.
		/// </summary>
		public double? AverageQueryRowCount { get; set; }
		public double AverageStatementsPerSession { get; set; }
		public int CountOfSessions { get; set; }
		public int NumberOfAlerts { get; set; }
		public int NumberOfEntitiesTypes { get; set; }
		public int NumberOfTransactions { get; set; }
		public int NumberOfTransactionCommits { get; set; }
		public int NumberOfTransactionRollbacks { get; set; }
	}

	public class TotalAndAverage
	{
		public int Total { get; set; }
		public double Average { get; set; }
	}

	public class AggregatedAlertSnapshot : IAggregatedAlertSnapshot
	{
		public AlertInformation Alert { get; set; }
		public int Count { get; set; }
	}
}
