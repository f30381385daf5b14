/*
 * One statement of a session, as the backend built it from the appender's records. The client
 * receives copies of it in the notifications and turns them into snapshots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using HibernatingRhinos.Profiler.Appender.CosmosDB.Integration;
using HibernatingRhinos.Profiler.Appender.Messages;
using HibernatingRhinos.Profiler.Appender.StackTraces;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.Bridge.Cosmos;

namespace HibernatingRhinos.Profiler.BackEnd.ModelBuilding
{
	[Serializable]
	public class Statement
	{
		/// <summary>
		/// Empty defaults keep CreateSnapshot's copies and CloneForClient from meeting null.
		/// </summary>
		public Statement()
		{
			Alerts = new List<AlertInformation>();
			Parameters = new Parameter[0];
			Tables = new string[0];
			CountOfRows = new int[0];
			Duration = new QueryDuration();
		}

		public Guid InternalId { get; set; }
		public Guid InternalSessionId { get; set; }
		public int Position { get; set; }
		public DateTime Timestamp { get; set; }
		public string RawSql { get; set; }
		public string FormattedSql { get; set; }
		public string ShortSql { get; set; }
		public string Url { get; set; }
		public string OrmError { get; set; }
		public Parameter[] Parameters { get; set; }
		public string[] Tables { get; set; }
		public QueryDuration Duration { get; set; }
		public int[] CountOfRows { get; set; }
		public bool IsCached { get; set; }
		public bool IsDDL { get; set; }
		public bool IsTransaction { get; set; }
		public bool IsSelectStatement { get; set; }
		public bool CanExecuteQuery { get; set; }
		/// <summary>
		/// The isolation level of the explicit transaction the statement ran in; null outside one.
		/// </summary>
		public string IsolationLevel { get; set; }
		public StackTraceInfo StackTrace { get; set; }
		public List<AlertInformation> Alerts { get; set; }

		/// <summary>
		/// The fields below are internal and set by the model builder. Etag holds the etag of the
		/// statement's last change.
		/// </summary>
		internal MessageWrapper.Types.MessageType Kind;
		internal CosmosOperation Cosmos;
		internal string AppenderStatementId;
		internal long Etag;

		public StatementSnapshot CreateSnapshot()
		{
			StatementSnapshot snapshot;
			// A Cosmos operation yields the Cosmos snapshot subtype. Its RequestCharge is null
			// when the response headers carry no charge.
			if (Cosmos != null)
			{
				// The numeric status code is cast to HttpStatusCode without checking.
				snapshot = new CosmosRequestOperationSnapshot
				{
					OperationType = Cosmos.OperationType,
					ResourceType = Cosmos.ResourceType,
					Protocol = Cosmos.Protocol,
					ItemId = Cosmos.ItemId,
					ResourceAddress = Cosmos.ResourceAddress,
					DatabaseName = Cosmos.DatabaseName,
					CollectionName = Cosmos.CollectionName,
					StatusCode = (HttpStatusCode)Cosmos.StatusCode,
					Body = Cosmos.Body,
					IsBatchOperation = Cosmos.IsBatchOperation,
					RequestHeaders = Cosmos.RequestHeaders,
					ResponseHeaders = Cosmos.ResponseHeaders,
					ClientDiagnosticStatistics = Cosmos.ClientDiagnosticStatistics,
					RequestCharge = Cosmos.ResponseHeaders != null && Cosmos.ResponseHeaders.HasRequestCharge ? Cosmos.ResponseHeaders.RequestCharge : (double?)null,
				};
			}
			else
			{
				snapshot = new StatementSnapshot();
			}
			snapshot.StatementId = InternalId;
			snapshot.SessionId = InternalSessionId;
			snapshot.Position = Position;
			snapshot.Timestamp = Timestamp;
			snapshot.RawSql = RawSql;
			snapshot.FormattedSql = FormattedSql;
			snapshot.ShortSql = ShortSql;
			snapshot.Url = Url;
			snapshot.OrmError = OrmError;
			// The arrays are copied, but the Parameter objects inside them are shared.
			snapshot.Parameters = Parameters.ToArray();
			snapshot.Tables = Tables.ToArray();
			snapshot.Duration = new QueryDuration { InDatabase = Duration.InDatabase, InNHibernate = Duration.InNHibernate };
			snapshot.CountOfRows = CountOfRows.ToArray();
			snapshot.IsCached = IsCached;
			snapshot.IsDDL = IsDDL;
			snapshot.IsTransaction = IsTransaction;
			snapshot.IsSelectStatement = IsSelectStatement;
			snapshot.CanExecuteQuery = CanExecuteQuery;
			// The stack trace is shared, not copied, like the Cosmos headers above.
			snapshot.StackTrace = StackTrace;
			snapshot.Alerts = Alerts.ToArray();
			snapshot.Etag = Etag;
			return snapshot;
		}

		internal Statement CloneForClient()
		{
			// A shallow copy: arrays, stack trace and Cosmos data stay shared. Alerts and Duration
			// are replaced because the builder changes those after a statement is sent.
			var clone = (Statement)MemberwiseClone();
			clone.Alerts = Alerts.ToList();
			clone.Duration = new QueryDuration { InDatabase = Duration.InDatabase, InNHibernate = Duration.InNHibernate };
			return clone;
		}
	}
}
