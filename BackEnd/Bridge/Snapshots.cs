/*
 * The small snapshot and status types that the bridge hands to the client.
 */
using System;
using System.Collections.Generic;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding;

namespace HibernatingRhinos.Profiler.BackEnd.Bridge
{
	/// <summary>
	/// The read-only statement fields that a statement filter reads.
	/// </summary>
	public interface IFilterableStatementSnapshot
	{
		string RawSql { get; }
		string FormattedSql { get; }
		QueryDuration Duration { get; }
		bool IsCached { get; }
		bool IsDDL { get; }
		bool IsTransaction { get; }
		int SessionStatementCount { get; }
	}

	public interface IFilterableSessionSnapshot
	{
		string Url { get; }
		int StatementCount { get; }
	}

	/// <summary>
	/// Per-session counts and flags, set through plain setters with nothing computed here.
	/// </summary>
	public class SessionStatistics
	{
		public string Name { get; set; }
		public int NumberOfStatements { get; set; }
		public int NumberOfCachedStatements { get; set; }
		public int NumberOfTransactionsStatements { get; set; }
		public bool HasWarnings { get; set; }
		public bool HasSuggestions { get; set; }
		public bool HasMajor { get; set; }
	}

	public class SessionUsageSnapshot
	{
		public TimeSpan Duration { get; set; }
		public int EntitiesLoaded { get; set; }
		/// <summary>
		/// The keys hash by title, so alerts with the same title share one entry.
		/// </summary>
		public IDictionary<AlertInformation, int> AggregatedAlerts { get; set; }
	}

	public class StatisticsSnapshot
	{
		public string Name { get; set; }
		/// <summary>
		/// Values are typed as object, so a reader has to cast each one to its real type.
		/// </summary>
		public Dictionary<string, object> Statistics { get; set; }
	}

	/// <summary>
	/// What changed since the etag the client asked with; each part is null when nothing of its
	/// kind changed.
	/// </summary>
	public class BackendNotification
	{
		public long Etag { get; set; }
		public Session[] ChangedSessions { get; set; }
		public Statement[] ChangedStatements { get; set; }
		public ApplicationInstanceInformation[] AttachedApplicationsStatus { get; set; }
	}

	/// <summary>
	/// Filled in by the thread that replays a capture. CompletedPercent is the stream position over
	/// its length, so 512 of 2048 bytes gives 25. Complete is set in a finally block, so it also
	/// becomes true when the load fails, and ExceptionMessage then holds the error.
	/// </summary>
	public class LoadFileStatus
	{
		public int NumberOfLoadedMessages { get; set; }
		public int CompletedPercent { get; set; }
		public bool Complete { get; set; }
		public string ExceptionMessage { get; set; }
	}

	public class OpenFileInfo
	{
		public string FileName { get; set; }
		/// <summary>
		/// Stays Guid.Empty when the other instance got no context file; otherwise it is the load
		/// token that GetLoadFileStatus takes.
		/// </summary>
		public Guid Token { get; set; }
	}
}
