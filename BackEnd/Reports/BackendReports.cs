/*
 * The reports the client polls, one source each. A source computes its snapshot from the
 * statements the model holds when asked for it, so clearing the model clears every report.
 * Transaction statements are no queries and are left out of the query reports; a statement
 * without the value a report groups by (a URL, a stack trace, an isolation level, ...) is left
 * out of that report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HibernatingRhinos.Profiler.Appender.StackTraces;
using HibernatingRhinos.Profiler.BackEnd.Messages;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding;
using HibernatingRhinos.Profiler.BackEnd.Reports.Cosmos;

namespace HibernatingRhinos.Profiler.BackEnd.Reports
{
	public class ReportSource<T>
	{
		private readonly Func<T> compute;

		internal ReportSource(Func<T> compute)
		{
			this.compute = compute;
		}

		public T GetReportSnapshot()
		{
			return compute();
		}
	}

	public class BackendReports
	{
		/// <summary>
		/// How many rows the expensive reports hold.
		/// </summary>
		private const int ExpensiveCount = 20;

		private readonly ModelBuilder model;

		internal BackendReports(ModelBuilder model)
		{
			this.model = model;
			UniqueQueries = Source(x => Aggregate(Queries(x)));
			QueriesByUrl = Source(x => Group(Queries(x), s => One(s.Url),
				g => new UrlQueriesSnapshot { Url = g.Key, Statements = Aggregate(g) }));
			QueriesByMethod = Source(x => Group(Queries(x), s => One(Caller(s)),
				g => new MethodQueriesSnapshot { FullName = g.Key, Statements = Aggregate(g) }));
			QueriesByIsolationLevel = Source(x => Group(Queries(x), s => One(s.IsolationLevel),
				g => new IsolationLevelQueriesSnapshot { IsolationLevel = g.Key, Statements = Aggregate(g) }));
			QueriesByTable = Source(x => Group(Queries(x), s => s.Tables,
				g => new TableQueriesSnapshot { Name = g.Key, Statements = Aggregate(g) }));
			QueriesByAlert = Source(x => Group(Queries(x), s => s.Alerts.Distinct(),
				g => new AlertQueriesSnapshot { Alert = g.Key, Statements = Aggregate(g) }));

			ExpensiveRequests = Source(x =>
			{
				var requests = AggregateRequests(Requests(x));
				return new ExpensiveRequestsSnapshot
				{
					ExpensiveRequestsByDuration = requests.OrderByDescending(r => r.AverageDuration).Take(ExpensiveCount).ToArray(),
					ExpensiveRequestsByRequestCharge = requests.OrderByDescending(r => r.AverageRequestCharge).Take(ExpensiveCount).ToArray()
				};
			});
			RequestsByUrl = Source(x => Group(Requests(x), s => One(s.Url),
				g => new UrlRequestsSnapshot { Url = g.Key, Requests = AggregateRequests(g) }));
			RequestsByMethod = Source(x => Group(Requests(x), s => One(Caller(s)),
				g => new MethodRequestsSnapshot { Name = Caller(g.First()).Method, TypeName = Caller(g.First()).Type, FullName = g.Key, Requests = AggregateRequests(g) }));
			RequestsByCollection = Source(x => Group(Requests(x), s => One(s.Cosmos.CollectionName),
				g => new CollectionRequestsSnapshot { Name = g.Key, Requests = AggregateRequests(g) }));
			RequestsByConsistencyLevel = Source(x => Group(Requests(x), s => One(s.Cosmos.RequestHeaders == null ? null : s.Cosmos.RequestHeaders.ConsistencyLevel),
				g => new ConsistencyLevelRequestSnapshot { ConsistencyLevel = g.Key, SessionId = g.First().InternalSessionId.ToString(), Requests = AggregateRequests(g) }));
			RequestsByAlert = Source(x => Group(Requests(x), s => s.Alerts.Distinct(),
				g => new AlertRequestsSnapshot { Alert = g.Key, Requests = AggregateRequests(g) }));
		}

		/// <summary>
		/// Unique queries, the most repeated first.
		/// </summary>
		public ReportSource<QueryAggregationSnapshot[]> UniqueQueries { get; private set; }
		public ReportSource<UrlQueriesSnapshot[]> QueriesByUrl { get; private set; }
		public ReportSource<MethodQueriesSnapshot[]> QueriesByMethod { get; private set; }
		/// <summary>
		/// Statements outside an explicit transaction are left out.
		/// </summary>
		public ReportSource<IsolationLevelQueriesSnapshot[]> QueriesByIsolationLevel { get; private set; }
		public ReportSource<TableQueriesSnapshot[]> QueriesByTable { get; private set; }
		public ReportSource<AlertQueriesSnapshot[]> QueriesByAlert { get; private set; }

		public ReportSource<ExpensiveRequestsSnapshot> ExpensiveRequests { get; private set; }
		public ReportSource<UrlRequestsSnapshot[]> RequestsByUrl { get; private set; }
		public ReportSource<MethodRequestsSnapshot[]> RequestsByMethod { get; private set; }
		public ReportSource<CollectionRequestsSnapshot[]> RequestsByCollection { get; private set; }
		public ReportSource<ConsistencyLevelRequestSnapshot[]> RequestsByConsistencyLevel { get; private set; }
		public ReportSource<AlertRequestsSnapshot[]> RequestsByAlert { get; private set; }

		private ReportSource<T> Source<T>(Func<IList<LiveSession>, T> compute)
		{
			return new ReportSource<T>(() => model.Read(compute));
		}

		private static IEnumerable<Statement> Queries(IList<LiveSession> sessions)
		{
			return sessions.SelectMany(x => x.Statements).Where(x => x.IsTransaction == false);
		}

		private static IEnumerable<Statement> Requests(IList<LiveSession> sessions)
		{
			return sessions.SelectMany(x => x.Statements).Where(x => x.Cosmos != null);
		}

		/// <summary>
		/// Groups the statements under each of their keys, in the order the keys first appear.
		/// </summary>
		private static T[] Group<TKey, T>(IEnumerable<Statement> statements, Func<Statement, IEnumerable<TKey>> keys, Func<IGrouping<TKey, Statement>, T> create)
		{
			return statements.SelectMany(s => keys(s).Select(k => new { k, s })).GroupBy(x => x.k, x => x.s).Select(create).ToArray();
		}

		private static IEnumerable<string> One(string key)
		{
			return string.IsNullOrEmpty(key) ? new string[0] : new[] { key };
		}

		/// <summary>
		/// The method that ran the statement: the first frame of its stack trace.
		/// </summary>
		private static StackTraceFrame Caller(Statement statement)
		{
			return statement.StackTrace == null ? null : statement.StackTrace.Frames.FirstOrDefault();
		}

		private static IEnumerable<string> One(StackTraceFrame frame)
		{
			return One(frame == null ? null : frame.ToString());
		}

		private static RelatedSessionSpecification[] RelatedSessions(IEnumerable<Statement> statements)
		{
			return statements.Select(x => x.InternalSessionId).Distinct().Select(x => new RelatedSessionSpecification { SessionId = x }).ToArray();
		}

		/// <summary>
		/// One row per SQL, the most repeated first; its options are those all its statements share.
		/// </summary>
		private static QueryAggregationSnapshot[] Aggregate(IEnumerable<Statement> statements)
		{
			return statements.GroupBy(x => x.RawSql).Select(g => new QueryAggregationSnapshot
			{
				RawSql = g.Key,
				ShortSql = g.First().ShortSql,
				FormattedSql = g.First().FormattedSql,
				Count = g.Count(),
				AverageDuration = g.Average(x => (double?)x.Duration.Value),
				Options = g.Select(Options).Aggregate((a, b) => a & b),
				RelatedSessions = RelatedSessions(g)
			}).OrderByDescending(x => x.Count).ToArray();
		}

		private static SqlStatementOptions Options(Statement statement)
		{
			return (statement.IsCached ? SqlStatementOptions.FromSecondLevelCache : SqlStatementOptions.None) |
				   (statement.IsDDL ? SqlStatementOptions.IsDDL : SqlStatementOptions.None) |
				   (statement.IsolationLevel != null ? SqlStatementOptions.ExplictTransaction : SqlStatementOptions.None);
		}

		/// <summary>
		/// One row per operation type, request and body, the most repeated first.
		/// </summary>
		private static RequestAggregationSnapshot[] AggregateRequests(IEnumerable<Statement> statements)
		{
			return statements.GroupBy(x => new { x.Cosmos.OperationType, x.RawSql, x.Cosmos.Body }).Select(g => new RequestAggregationSnapshot
			{
				RequestType = g.Key.OperationType,
				ShortRequestInfo = g.First().ShortSql,
				FormattedRequestInfo = g.First().FormattedSql,
				Body = g.Key.Body,
				Count = g.Count(),
				AverageDuration = g.Average(x => (double?)x.Duration.Value),
				AverageRequestCharge = g.Average(x => x.Cosmos.ResponseHeaders != null && x.Cosmos.ResponseHeaders.HasRequestCharge ? x.Cosmos.ResponseHeaders.RequestCharge : (double?)null),
				RelatedSessions = RelatedSessions(g)
			}).OrderByDescending(x => x.Count).ToArray();
		}
	}
}
