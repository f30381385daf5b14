/*
 * Builds sessions and statements from the appender's records and answers the client's questions
 * about them. Every change raises a global etag and stamps it on what changed, so the client can
 * ask for what changed since the etag it saw last. All access goes through one lock: records come
 * from several connections and file loads at once while the client polls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HibernatingRhinos.Profiler.Appender.Messages;
using HibernatingRhinos.Profiler.Appender.StackTraces;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding.Cosmos;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.BackEnd.Settings;
using MessageType = HibernatingRhinos.Profiler.Appender.Messages.MessageWrapper.Types.MessageType;

namespace HibernatingRhinos.Profiler.BackEnd.ModelBuilding
{
	/// <summary>
	/// The backend's side of one session: the session the client gets copies of, and what the
	/// backend needs to keep building it.
	/// </summary>
	internal class LiveSession
	{
		public Session Session;
		public string AppenderId;
		/// <summary>
		/// Maps the appender's statement id to its statement. StatementDuration and
		/// StatementRowCount records come after their StatementExecuted, and Find uses this map to
		/// reach the statement they update. Only statements with a non-empty appender id are added,
		/// and a repeated id replaces the earlier entry.
		/// </summary>
		public readonly Dictionary<string, Statement> StatementsByAppenderId = new Dictionary<string, Statement>();
		/// <summary>
		/// Entity name to the identifiers loaded, in load order and with repeats kept.
		/// EntitySnapshots is rebuilt from this on every EntityLoaded record.
		/// </summary>
		public readonly Dictionary<string, List<string>> Entities = new Dictionary<string, List<string>>();
		public readonly HashSet<int> Threads = new HashSet<int>();
		/// <summary>
		/// Counts every EntityLoaded record, repeats included. Loading Order 1 twice gives 2 here,
		/// but only one identifier in EntitySnapshots.
		/// </summary>
		public int EntitiesLoaded;
		/// <summary>
		/// The isolation level of the open explicit transaction; null outside one.
		/// </summary>
		public string IsolationLevel;

		/// <summary>
		/// Reads through to the session's own queue, so it sees each statement as soon as
		/// AddStatement enqueues it.
		/// </summary>
		public IEnumerable<Statement> Statements
		{
			get { return Session.Statements; }
		}
	}

	internal class ModelBuilder
	{
		/// <summary>
		/// Guards every field below. Each public member takes it for its whole body.
		/// </summary>
		private readonly object sync = new object();
		/// <summary>
		/// Sessions in the order they were opened. Notifications, usage and ClearExcept all scan
		/// this list.
		/// </summary>
		private readonly List<LiveSession> sessions = new List<LiveSession>();
		private readonly Dictionary<string, LiveSession> sessionsByAppenderId = new Dictionary<string, LiveSession>();
		/// <summary>
		/// The key of each pair is the etag of the instance's last change, so GetNotificationsSince
		/// can filter instances the same way it filters sessions.
		/// </summary>
		private readonly Dictionary<Guid, KeyValuePair<long, ApplicationInstanceInformation>> applications =
			new Dictionary<Guid, KeyValuePair<long, ApplicationInstanceInformation>>();
		/// <summary>
		/// Keeps the latest snapshot per name, with no etag. A later record with the same name
		/// replaces it.
		/// </summary>
		private readonly Dictionary<string, StatisticsSnapshot> statistics = new Dictionary<string, StatisticsSnapshot>();
		/// <summary>
		/// Starts at 0. It is raised once per session record, once per Attach and once per known
		/// instance in Detach, and ClearExcept never resets it.
		/// </summary>
		private long etag;
		/// <summary>
		/// Numbers the default session names. It returns to 0 only when ClearExcept keeps no
		/// session.
		/// </summary>
		private int sessionNumber;

		public Configuration Configuration { get; set; }

		/// <summary>
		/// The callback gets the live list, not a copy. Anything it returns that refers into that
		/// list is read after the lock is released.
		/// </summary>
		public T Read<T>(Func<IList<LiveSession>, T> read)
		{
			lock (sync)
				return read(sessions);
		}

		/// <summary>
		/// Applies one record. Returns false for a record that builds nothing (it is not kept in
		/// a capture).
		/// </summary>
		public bool Process(MessageWrapper message)
		{
			lock (sync)
			{
				switch (message.Type)
				{
					// A statistics record is kept and counts as applied, but it raises no etag, so
					// pollers only see it through GetStatistics.
					case MessageType.Statistics:
						statistics[message.Statistics.Name] = new StatisticsSnapshot
						{
							Name = message.Statistics.Name,
							Statistics = message.Statistics.Values.ToDictionary(x => x.Key, x => (object)x.Value)
						};
						return true;
					case MessageType.SessionOpened:
					case MessageType.SessionClosed:
					case MessageType.StatementExecuted:
					case MessageType.StatementDuration:
					case MessageType.StatementRowCount:
					case MessageType.TransactionBegin:
					case MessageType.TransactionCommit:
					case MessageType.TransactionRollback:
					case MessageType.EntityLoaded:
					case MessageType.OrmError:
						ProcessSessionRecord(message);
						return true;
					default:
						return false;
				}
			}
		}

		private void ProcessSessionRecord(MessageWrapper message)
		{
			// Any session record opens its session if that session is unknown. A statement whose
			// SessionOpened never arrived still gets a session, named "#n" and timed from this
			// record.
			var live = GetOrOpenSession(message);
			var session = live.Session;
			var changed = new List<Statement>();
			live.Threads.Add(message.ThreadId);
			switch (message.Type)
			{
				case MessageType.SessionOpened:
					// An empty name keeps the default "[[Session]] #n" name.
					if (string.IsNullOrEmpty(message.Session.Name) == false)
						session.Name = message.Session.Name;
					session.Url = message.Session.Url;
					session.Id.ScopeName = message.Session.ScopeName;
					break;
				case MessageType.SessionClosed:
					session.IsOpen = false;
					// Close time minus the time of the session's first record.
					session.Duration = ToDateTime(message.Timestamp) - session.Id.Timestamp;
					break;
				case MessageType.StatementExecuted:
					changed.Add(AddStatement(live, message, message.Statement.Sql, message.Statement));
					break;
				case MessageType.StatementDuration:
					changed.AddRange(Find(live, message.Duration.StatementId, x =>
					{
						if (message.Duration.HasInDatabaseMs)
							x.Duration.InDatabase = message.Duration.InDatabaseMs;
						if (message.Duration.HasTotalMs)
							x.Duration.InNHibernate = message.Duration.TotalMs;
					}));
					break;
				case MessageType.StatementRowCount:
					changed.AddRange(Find(live, message.RowCount.StatementId, x => x.CountOfRows = message.RowCount.Counts.ToArray()));
					break;
				case MessageType.TransactionBegin:
					// Kept on the live session so that AddStatement stamps the level on every
					// statement until the commit or rollback. Set before AddStatement, so the
					// begin statement carries it too.
					live.IsolationLevel = string.IsNullOrEmpty(message.IsolationLevel) ? "Unspecified" : message.IsolationLevel;
					changed.Add(AddStatement(live, message, "begin transaction with isolation level: " + live.IsolationLevel, null));
					break;
				case MessageType.TransactionCommit:
				case MessageType.TransactionRollback:
					changed.Add(AddStatement(live, message, message.Type == MessageType.TransactionCommit ? "commit transaction" : "rollback transaction", null));
					// Cleared only after AddStatement, so the commit or rollback statement still
					// carries the level.
					live.IsolationLevel = null;
					break;
				case MessageType.EntityLoaded:
					List<string> identifiers;
					if (live.Entities.TryGetValue(message.Entity.Name, out identifiers) == false)
						live.Entities[message.Entity.Name] = identifiers = new List<string>();
					identifiers.Add(message.Entity.Identifier);
					live.EntitiesLoaded++;
					// Rebuilt whole, with distinct identifiers. Order loaded as 1, 1, 2 yields
					// Order [1, 2].
					session.EntitySnapshots = live.Entities
						.Select(x => new EntitySnapshot { Name = x.Key, Identifiers = x.Value.Distinct().ToArray() })
						.ToArray();
					break;
				case MessageType.OrmError:
					// The error text serves as the statement's SQL. Raise runs before the Analyze
					// loop below sees the statement.
					var error = AddStatement(live, message, message.Error, null);
					error.OrmError = message.Error;
					AlertRules.Raise(Configuration, error, AlertInformation.OrmError);
					changed.Add(error);
					break;
			}
			// Iterates a copy because Analyze's results are appended to the same list. Those
			// results get stamped with the new etag, but they are not analyzed again.
			foreach (var statement in changed.ToArray())
				changed.AddRange(AlertRules.Analyze(Configuration, live, statement));
			// One etag per record. The session is stamped even when no statement changed, such as
			// for an unknown statement id, so its copy goes out on the next poll.
			etag++;
			foreach (var statement in changed)
				statement.Etag = etag;
			session.Etag = etag;
			var cosmosSession = session as CosmosSession;
			if (cosmosSession != null)
			{
				// Recomputed over all statements on every record. Sum over nullable values skips
				// nulls and gives 0 when none has a charge; charges of 2.5 and 1.0 give 3.5.
				cosmosSession.RequestCharge = session.Statements
					.Where(x => x.Cosmos != null && x.Cosmos.ResponseHeaders != null && x.Cosmos.ResponseHeaders.HasRequestCharge)
					.Sum(x => (double?)x.Cosmos.ResponseHeaders.RequestCharge);
			}
		}

		private LiveSession GetOrOpenSession(MessageWrapper message)
		{
			LiveSession live;
			if (sessionsByAppenderId.TryGetValue(message.SessionId, out live))
				return live;
			// The session type follows the profile current when the session opens.
			var session = Profile.Current is CosmosDBProfile ? new CosmosSession() : new Session();
			// A non-GUID appender id gets a random guid. The link back to the appender id lives
			// only in sessionsByAppenderId and AppenderId.
			session.InternalId = ToGuid(message.SessionId);
			session.Name = "[[Session]] #" + (++sessionNumber);
			session.Id.Timestamp = ToDateTime(message.Timestamp);
			session.IsOpen = true;
			live = new LiveSession { Session = session, AppenderId = message.SessionId };
			sessionsByAppenderId[message.SessionId] = live;
			sessions.Add(live);
			return live;
		}

		private Statement AddStatement(LiveSession live, MessageWrapper message, string sql, StatementInfo info)
		{
			var session = live.Session;
			// Position is 1-based in arrival order, so the third statement gets 3. IsolationLevel
			// is null outside an explicit transaction.
			var statement = new Statement
			{
				InternalId = Guid.NewGuid(),
				InternalSessionId = session.InternalId,
				Position = session.Statements.Count + 1,
				Timestamp = ToDateTime(message.Timestamp),
				RawSql = sql ?? "",
				Url = session.Url,
				Kind = message.Type,
				IsolationLevel = live.IsolationLevel,
				IsTransaction = message.Type == MessageType.TransactionBegin ||
								message.Type == MessageType.TransactionCommit ||
								message.Type == MessageType.TransactionRollback,
			};
			// RawSql is never null here because of the ?? above.
			statement.FormattedSql = SqlAnalyzer.Format(statement.RawSql);
			statement.ShortSql = SqlAnalyzer.Shorten(statement.RawSql);
			// Transaction and error statements have no info. They keep empty parameters and
			// tables, false flags and no appender id, so duration and row-count records can never
			// reach them.
			if (info != null)
			{
				statement.AppenderStatementId = info.StatementId;
				statement.IsCached = info.IsCached;
				statement.Parameters = info.Parameters.Select(x => new Parameter { Name = x.Name, Value = x.Value, Type = x.Type }).ToArray();
				statement.Cosmos = info.Cosmos;
				if (info.StackTrace != null)
				{
					// Frames in infrastructure namespaces are dropped.
					statement.StackTrace = new StackTraceInfo
					{
						Frames = info.StackTrace.Frames.Where(x => IsInfrastructure(x.Type) == false).Select(x => new StackTraceFrame
						{
							Type = x.Type,
							Method = x.Method,
							File = x.File,
							Line = x.Line,
							Column = x.Column
						}).ToArray()
					};
				}
				statement.IsSelectStatement = SqlAnalyzer.IsSelect(statement.RawSql);
				statement.IsDDL = SqlAnalyzer.IsDDL(statement.RawSql);
				statement.CanExecuteQuery = statement.IsSelectStatement;
				// For Cosmos operations the table list is the collection name, or empty; the SQL
				// is not parsed.
				statement.Tables = info.Cosmos != null
					? new[] { info.Cosmos.CollectionName }.Where(x => string.IsNullOrEmpty(x) == false).ToArray()
					: SqlAnalyzer.GetTables(statement.RawSql);
				if (string.IsNullOrEmpty(info.StatementId) == false)
					live.StatementsByAppenderId[info.StatementId] = statement;
			}
			session.Statements.Enqueue(statement);
			session.StatementsById[statement.InternalId] = statement;
			// Set after the enqueue, so it equals the number of statements the backend holds.
			session.StatementsCount = session.Statements.Count;
			return statement;
		}

		private bool IsInfrastructure(string type)
		{
			// A null Configuration keeps every frame. The added "." makes a namespace match only
			// whole segments: "NHibernate" drops "NHibernate.Impl.X" but not "NHibernateX.Y".
			return Configuration != null && Configuration.InfrastructureNamespaces.Any(x => type.StartsWith(x + "."));
		}

		private static IEnumerable<Statement> Find(LiveSession live, string statementId, Action<Statement> update)
		{
			Statement statement;
			// A null or unknown id returns nothing and never runs update.
			if (statementId == null || live.StatementsByAppenderId.TryGetValue(statementId, out statement) == false)
				return new Statement[0];
			update(statement);
			return new[] { statement };
		}

		public Guid Attach(string name, string instanceId, bool isProductionProfiling)
		{
			lock (sync)
			{
				var id = ToGuid(instanceId);
				// Attaching the same id again replaces the entry with a fresh etag. A non-GUID
				// instance id gets a new random guid on every call, so each such attach adds an
				// entry.
				applications[id] = new KeyValuePair<long, ApplicationInstanceInformation>(++etag, new ApplicationInstanceInformation
				{
					Id = id,
					Name = name,
					IsProductionProfiling = isProductionProfiling
				});
				return id;
			}
		}

		public void Detach(IEnumerable<Guid> instances)
		{
			lock (sync)
			{
				foreach (var instance in instances)
				{
					KeyValuePair<long, ApplicationInstanceInformation> application;
					if (applications.TryGetValue(instance, out application) == false)
						continue;
					// Marks the stored object itself, then re-keys it with a fresh etag so the
					// next poll reports it. Unknown ids raise no etag.
					application.Value.IsDetached = true;
					applications[instance] = new KeyValuePair<long, ApplicationInstanceInformation>(++etag, application.Value);
				}
			}
		}

		public BackendNotification GetNotificationsSince(long since)
		{
			lock (sync)
			{
				// A poller ahead of the builder gets null, not an empty notification. Everything
				// stamped exactly `since` is included in the result.
				if (etag < since)
					return null;
				// Statements are searched only in changed sessions. This works because every
				// statement change also stamps its session with the same etag.
				var changedSessions = sessions.Where(x => x.Session.Etag >= since).ToArray();
				// Statements are cloned so that later changes to alerts or durations don't reach
				// what was sent.
				var changedStatements = changedSessions
					.SelectMany(x => x.Session.Statements.Where(s => s.Etag >= since))
					.Select(x => x.CloneForClient())
					.ToArray();
				// Copies, because Detach later mutates the stored objects.
				var changedApplications = applications.Values.Where(x => x.Key >= since)
					.Select(x => new ApplicationInstanceInformation
					{
						Id = x.Value.Id,
						Name = x.Value.Name,
						IsDetached = x.Value.IsDetached,
						IsProductionProfiling = x.Value.IsProductionProfiling
					}).ToArray();
				// Empty groups are sent as null, not as empty arrays.
				return new BackendNotification
				{
					Etag = etag,
					ChangedSessions = changedSessions.Length == 0 ? null : changedSessions.Select(x => x.Session.CloneForClient()).ToArray(),
					ChangedStatements = changedStatements.Length == 0 ? null : changedStatements,
					AttachedApplicationsStatus = changedApplications.Length == 0 ? null : changedApplications
				};
			}
		}

		public SessionUsageSnapshot GetSessionUsage(Guid sessionId)
		{
			lock (sync)
			{
				var live = sessions.FirstOrDefault(x => x.Session.InternalId == sessionId);
				if (live == null)
					return null;
				// An open session's duration runs up to now. Both times are local, because
				// ToDateTime converts to local time. Alerts are counted per distinct value across
				// all statements.
				return new SessionUsageSnapshot
				{
					Duration = live.Session.Duration ?? DateTime.Now - live.Session.Id.Timestamp,
					EntitiesLoaded = live.EntitiesLoaded,
					AggregatedAlerts = live.Statements.SelectMany(x => x.Alerts)
						.GroupBy(x => x)
						.ToDictionary(x => x.Key, x => x.Count())
				};
			}
		}

		public StatisticsSnapshot[] GetStatistics()
		{
			lock (sync)
				return statistics.Values.ToArray();
		}

		/// <summary>
		/// Drops every session but the given ones and returns the appender ids of those kept.
		/// </summary>
		public HashSet<string> ClearExcept(ICollection<Guid> sessionIds)
		{
			lock (sync)
			{
				sessions.RemoveAll(x => sessionIds.Contains(x.Session.InternalId) == false);
				// Numbering restarts only if nothing is kept; otherwise new names continue after
				// the last number.
				if (sessions.Count == 0)
					sessionNumber = 0;
				// Rebuilt from the kept sessions only, so a later record for a dropped appender id
				// opens a new session.
				sessionsByAppenderId.Clear();
				foreach (var live in sessions)
					sessionsByAppenderId[live.AppenderId] = live;
				return new HashSet<string>(sessionsByAppenderId.Keys);
			}
		}

		private static Guid ToGuid(string id)
		{
			Guid guid;
			return Guid.TryParse(id, out guid) ? guid : Guid.NewGuid();
		}

		private static DateTime ToDateTime(long ticks)
		{
			// 0 means no timestamp and gives the current time. Any other value is read as UTC
			// ticks and converted to local time.
			return ticks == 0 ? DateTime.Now : new DateTime(ticks, DateTimeKind.Utc).ToLocalTime();
		}
	}
}
