/*
 * Records each statement of a comparison together with its diff status and its session, and keeps
 * the insertion order for enumeration. A lookup for a statement that was never added reports
 * Matched instead of failing.
 */
using System.Collections.Generic;
using HibernatingRhinos.Profiler.Client.Statements;

namespace HibernatingRhinos.Profiler.Client.Sessions
{
	public class SessionDiffResult
	{
		private readonly Dictionary<IStatementModel, DiffStatus> diffStatuses = new Dictionary<IStatementModel, DiffStatus>();
		private readonly Dictionary<IStatementModel, ISessionItem> statementSessions = new Dictionary<IStatementModel, ISessionItem>();
		private readonly List<IStatementModel> allStatements = new List<IStatementModel>();

		public IEnumerable<IStatementModel> Statements => allStatements;

		public void Add(IStatementModel statement, ISessionItem session, DiffStatus status)
		{
			allStatements.Add(statement);
			// The dictionaries reject a second Add of the same statement with an
			// ArgumentException.
			diffStatuses.Add(statement, status);
			statementSessions.Add(statement, session);
		}

		public bool Contains(IStatementModel statement)
		{
			return diffStatuses.ContainsKey(statement);
		}

		public DiffStatus GetStatementStatus(IStatementModel statementModel)
		{
			DiffStatus status;
			// Statements absent from the map default to Matched.
			if (diffStatuses.TryGetValue(statementModel, out status) == false)
				return DiffStatus.Matched;

			return status;
		}
	}
}
