/*
 * Raises alerts on the statements the model builds. An alert that the user ignored for a
 * statement (same alert, same operation, same call stack) is not raised on it again.
 */
using System.Collections.Generic;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Settings;

namespace HibernatingRhinos.Profiler.BackEnd.ModelBuilding
{
	internal static class AlertRules
	{
		/// <summary>
		/// Runs the rules after a statement of the session changed and returns the other
		/// statements whose alerts changed.
		/// </summary>
		public static IEnumerable<Statement> Analyze(Configuration configuration, LiveSession session, Statement statement)
		{
			return new Statement[0];
		}

		public static bool Raise(Configuration configuration, Statement statement, AlertInformation alert)
		{
			if (statement.Alerts.Contains(alert) || IsIgnored(configuration, statement, alert))
				return false;
			statement.Alerts.Add(alert);
			return true;
		}

		private static bool IsIgnored(Configuration configuration, Statement statement, AlertInformation alert)
		{
			if (configuration == null)
				return false;
			var operation = GetOperationForIgnoredAlert(statement);
			var frames = statement.StackTrace == null || statement.StackTrace.Frames == null
				? new string[0]
				: statement.StackTrace.Frames.Select(x => x.Method).ToArray();
			lock (configuration.IgnoredAlertsOnStatements)
			{
				return configuration.IgnoredAlertsOnStatements.Any(x =>
					x.Alert == alert.Title &&
					x.Operation == operation &&
					(x.StackTraceFrames ?? new string[0]).SequenceEqual(frames));
			}
		}

		private static string GetOperationForIgnoredAlert(Statement statement)
		{
			var cosmos = statement.Cosmos;
			return cosmos == null
				? statement.RawSql
				: CosmosOperationProcessor.GetOperationForIgnoredAlert(cosmos.OperationType, cosmos.ResourceType, cosmos.ResourceAddress, cosmos.ItemId, statement.RawSql);
		}
	}
}
