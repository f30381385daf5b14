/*
 * The backend's settings, held in the user's preferences: the thresholds of the alert rules, the
 * alerts the user ignored, the namespaces left out of stack traces and how source files open from
 * a stack trace.
 */
using System;
using System.Collections.Concurrent;

namespace HibernatingRhinos.Profiler.BackEnd.Settings
{
	[Serializable]
	public class Configuration
	{
		public Configuration()
		{
			IgnoredAlertsOnStatements = new ConcurrentBag<IgnoredAlertInfo>();
			InfrastructureNamespaces = new string[0];
			DefaultEditor = true;
			SelectNPlusOneThreshold = 10;
			TooManyDatabaseCallsThreshold = 30;
			ExcessiveNumberOfRowsThreshold = 1000;
			LargeNumberOfWritesThreshold = 30;
			LowIndexUtilizationRatioThreshold = 0.5;
		}

		/// <summary>
		/// The client adds to it while the backend reads it, so it is a collection that may be
		/// read while another thread adds. An entry without an operation ignores its alert everywhere.
		/// </summary>
		public ConcurrentBag<IgnoredAlertInfo> IgnoredAlertsOnStatements { get; set; }

		/// <summary>
		/// Stack trace frames of types in these namespaces are left out. Replaced whole, never changed.
		/// </summary>
		public string[] InfrastructureNamespaces { get; set; }

		/// <summary>
		/// True opens source files with the program the system links to them; false with EditorPath.
		/// </summary>
		public bool DefaultEditor { get; set; }
		public string EditorPath { get; set; }

		/// <summary>
		/// The same statement more than this many times in a session.
		/// </summary>
		public int SelectNPlusOneThreshold { get; set; }

		/// <summary>
		/// More statements than this in a session, transactions aside.
		/// </summary>
		public int TooManyDatabaseCallsThreshold { get; set; }

		/// <summary>
		/// More rows than this returned by one statement.
		/// </summary>
		public int ExcessiveNumberOfRowsThreshold { get; set; }

		/// <summary>
		/// More writes (insert, update, delete, merge) than this in a session.
		/// </summary>
		public int LargeNumberOfWritesThreshold { get; set; }

		/// <summary>
		/// A Cosmos DB query whose index utilization ratio (0 to 1) is below this.
		/// </summary>
		public double LowIndexUtilizationRatioThreshold { get; set; }

		/// <summary>
		/// Puts back the defaults of what a stored configuration lacks or holds out of range.
		/// </summary>
		public void EnsureIsValid()
		{
			var defaults = new Configuration();
			if (IgnoredAlertsOnStatements == null)
				IgnoredAlertsOnStatements = defaults.IgnoredAlertsOnStatements;
			if (InfrastructureNamespaces == null)
				InfrastructureNamespaces = defaults.InfrastructureNamespaces;
			if (SelectNPlusOneThreshold <= 0)
				SelectNPlusOneThreshold = defaults.SelectNPlusOneThreshold;
			if (TooManyDatabaseCallsThreshold <= 0)
				TooManyDatabaseCallsThreshold = defaults.TooManyDatabaseCallsThreshold;
			if (ExcessiveNumberOfRowsThreshold <= 0)
				ExcessiveNumberOfRowsThreshold = defaults.ExcessiveNumberOfRowsThreshold;
			if (LargeNumberOfWritesThreshold <= 0)
				LargeNumberOfWritesThreshold = defaults.LargeNumberOfWritesThreshold;
			if (LowIndexUtilizationRatioThreshold <= 0 || LowIndexUtilizationRatioThreshold > 1)
				LowIndexUtilizationRatioThreshold = defaults.LowIndexUtilizationRatioThreshold;
		}
	}

	[Serializable]
	public class IgnoredAlertInfo
	{
		public string Alert { get; set; }
		public string Operation { get; set; }
		public string[] StackTraceFrames { get; set; }
	}
}
