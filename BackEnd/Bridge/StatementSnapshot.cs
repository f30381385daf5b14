/*
 * A statement as the client shows it: a fresh copy on every request, which the client may change
 * (it numbers recent statements through Position). Two snapshots are equal when they come from the
 * same version of the same statement, so a client skips snapshots that did not change.
 */
using System;
using HibernatingRhinos.Profiler.Appender.StackTraces;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding;

namespace HibernatingRhinos.Profiler.BackEnd.Bridge
{
	[Serializable]
	public class StatementSnapshot
	{
		public Guid StatementId { get; set; }
		public Guid SessionId { get; set; }
		public int Position { get; set; }
		public DateTime Timestamp { get; set; }
		public string RawSql { get; set; }
		public string FormattedSql { get; set; }
		public string ShortSql { get; set; }
		public string Prefix { get; set; }
		public string Url { get; set; }
		public string StarColor { get; set; }
		public bool CanExecuteQuery { get; set; }
		public bool IsSelectStatement { get; set; }
		public bool IsCached { get; set; }
		public bool IsDDL { get; set; }
		public bool IsTransaction { get; set; }
		public int SessionStatementCount { get; set; }
		public AlertInformation[] Alerts { get; set; }
		public Parameter[] Parameters { get; set; }
		public string[] Tables { get; set; }
		public QueryDuration Duration { get; set; }
		public int[] CountOfRows { get; set; }
		public string OrmError { get; set; }
		public SolutionItem ErrorSolution { get; set; }
		public StackTraceInfo StackTrace { get; set; }

		/// <summary>
		/// The version of the statement this snapshot was taken from.
		/// </summary>
		public long Etag { get; set; }

		public override bool Equals(object obj)
		{
			var other = obj as StatementSnapshot;
			return other != null && other.StatementId == StatementId && other.Etag == Etag &&
				other.SessionStatementCount == SessionStatementCount && other.GetType() == GetType();
		}

		public override int GetHashCode()
		{
			return StatementId.GetHashCode() ^ Etag.GetHashCode();
		}
	}
}
