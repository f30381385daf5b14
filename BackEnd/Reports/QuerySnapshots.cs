/*
 * The rows of the SQL reports: statements aggregated by their SQL, alone or within a group
 * (a URL, a calling method, an isolation level, a table, an alert).
 */
using System;
using System.Collections.Generic;
using HibernatingRhinos.Profiler.BackEnd.Messages;

namespace HibernatingRhinos.Profiler.BackEnd.Reports
{
	public class RelatedSessionSpecification
	{
		public Guid SessionId { get; set; }
	}

	public class QueryAggregationSnapshot
	{
		public string RawSql { get; set; }
		public string ShortSql { get; set; }
		public string FormattedSql { get; set; }
		public int Count { get; set; }
		public double? AverageDuration { get; set; }
		public SqlStatementOptions Options { get; set; }
		public RelatedSessionSpecification[] RelatedSessions { get; set; }
	}

	public class UrlQueriesSnapshot
	{
		public string Url { get; set; }
		public IEnumerable<QueryAggregationSnapshot> Statements { get; set; }
	}

	public class MethodQueriesSnapshot
	{
		public string FullName { get; set; }
		public IEnumerable<QueryAggregationSnapshot> Statements { get; set; }
	}

	public class IsolationLevelQueriesSnapshot
	{
		public string IsolationLevel { get; set; }
		public IEnumerable<QueryAggregationSnapshot> Statements { get; set; }
	}

	public class TableQueriesSnapshot
	{
		public string Name { get; set; }
		public IEnumerable<QueryAggregationSnapshot> Statements { get; set; }
	}

	public class AlertQueriesSnapshot
	{
		public AlertInformation Alert { get; set; }
		public IEnumerable<QueryAggregationSnapshot> Statements { get; set; }
	}
}
