/*
 * A session as the client receives it. Each change arrives as a new Session copy with no
 * statements; the client moves the statements it already holds into it and adds the changed
 * ones, so StatementsCount (what the backend holds) against Statements.Count (what the client
 * holds) tells whether every statement arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Bridge;

namespace HibernatingRhinos.Profiler.BackEnd.ModelBuilding
{
	[Serializable]
	public class Session
	{
		public Session()
		{
			Id = new SessionId();
			Statements = new Queue<Statement>();
			StatementsById = new Dictionary<Guid, Statement>();
			EntitySnapshots = new EntitySnapshot[0];
		}

		public Guid InternalId { get; set; }
		public SessionId Id { get; set; }
		public string Name { get; set; }
		public string Url { get; set; }
		public string StarColor { get; set; }
		public TimeSpan? Duration { get; set; }
		public bool IsOpen { get; set; }
		public int StatementsCount { get; set; }
		public Queue<Statement> Statements { get; set; }
		[Newtonsoft.Json.JsonIgnore]
		public IDictionary<Guid, Statement> StatementsById { get; set; }
		public EntitySnapshot[] EntitySnapshots { get; set; }

		internal long Etag;

		public IEnumerable<StatementSnapshot> GetStatementsSnapshots()
		{
			return Statements.OrderBy(x => x.Position).Select(x =>
			{
				var snapshot = x.CreateSnapshot();
				snapshot.SessionStatementCount = StatementsCount;
				return snapshot;
			}).ToArray();
		}

		public SessionStatistics CreateSessionStatistics()
		{
			var statements = Statements.ToArray();
			var severities = statements.SelectMany(x => x.Alerts).Select(x => x.Severity).ToArray();
			return new SessionStatistics
			{
				Name = Name,
				NumberOfStatements = statements.Count(x => x.IsTransaction == false),
				NumberOfCachedStatements = statements.Count(x => x.IsCached),
				NumberOfTransactionsStatements = statements.Count(x => x.IsTransaction),
				HasWarnings = severities.Contains(Severity.Error),
				HasSuggestions = severities.Contains(Severity.PotentialIssue),
				HasMajor = severities.Contains(Severity.Major),
			};
		}

		/// <summary>
		/// A copy for the client, without the statements.
		/// </summary>
		internal virtual Session CloneForClient()
		{
			var clone = (Session)MemberwiseClone();
			clone.Id = new SessionId { Timestamp = Id.Timestamp, ScopeName = Id.ScopeName };
			clone.Statements = new Queue<Statement>();
			clone.StatementsById = new Dictionary<Guid, Statement>();
			return clone;
		}
	}

	[Serializable]
	public class SessionId
	{
		public DateTime Timestamp { get; set; }
		public string ScopeName { get; set; }
	}

	[Serializable]
	public class EntitySnapshot
	{
		public string Name { get; set; }
		public IEnumerable<string> Identifiers { get; set; }
	}

	public class ApplicationInstanceInformation
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public bool IsDetached { get; set; }
		public bool IsProductionProfiling { get; set; }
	}

	/// <summary>
	/// A known solution for an error that the data access layer reported.
	/// </summary>
	[Serializable]
	public class SolutionItem
	{
		public string Slug { get; set; }
	}
}
