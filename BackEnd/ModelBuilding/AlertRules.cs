/*
 * Raises alerts on the statements the model builds, from the thresholds of the configuration. An
 * alert that the user ignored for a statement (same alert, same operation, same call stack), or
 * everywhere (no operation), is not raised on it again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using HibernatingRhinos.Profiler.Appender.CosmosDB.Integration;
using HibernatingRhinos.Profiler.BackEnd.Settings;
using MessageType = HibernatingRhinos.Profiler.Appender.Messages.MessageWrapper.Types.MessageType;

namespace HibernatingRhinos.Profiler.BackEnd.ModelBuilding
{
	/// <summary>
	/// Keeps no state. Its only effect is adding shared AlertInformation objects to
	/// statement.Alerts through Raise.
	/// </summary>
	internal static class AlertRules
	{
		/// <summary>
		/// IgnoreCase lets "limit" or "where" match in any case. Singleline lets "." cross line
		/// breaks, so Filter reaches past a newline to the end of the text.
		/// </summary>
		private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
		/// <summary>
		/// Any of these words anywhere in the text counts as a limit, even inside a subquery. For
		/// example, "SELECT TOP 10 * FROM t" matches, so UnboundedResultSet raises nothing for it.
		/// </summary>
		private static readonly Regex RowLimit = new Regex(@"\b(?:TOP|LIMIT|FETCH\s+(?:FIRST|NEXT)|ROWNUM)\b", Options);
		/// <summary>
		/// Takes everything from the first WHERE to the end, ORDER BY included. With no WHERE the
		/// match value is empty and none of the function patterns can match.
		/// </summary>
		private static readonly Regex Filter = new Regex(@"\bWHERE\b.*", Options);
		private static readonly Regex UpperLower = new Regex(@"\b(?:UPPER|LOWER)\s*\(", Options);
		private static readonly Regex Contains = new Regex(@"\bCONTAINS\s*\(", Options);
		/// <summary>
		/// The \b before each name and the \s*\( after it mean "TRIM (x)" matches, while a name
		/// such as "Trimmed" does not.
		/// </summary>
		private static readonly Regex StringFunction = new Regex(@"\b(?:ENDSWITH|INDEX_OF|LENGTH|LTRIM|RTRIM|TRIM|REPLACE|REPLICATE|REVERSE|SUBSTRING|CONCAT)\s*\(", Options);
		private static readonly Regex MathFunction = new Regex(@"\b(?:ABS|CEILING|FLOOR|ROUND|TRUNC|POWER|SQRT|SQUARE|EXP|LOG|LOG10|SIGN|SIN|COS|TAN|COT|ASIN|ACOS|ATAN|ATN2|DEGREES|RADIANS)\s*\(", Options);
		/// <summary>
		/// The key read from the query metrics' AllStats.
		/// </summary>
		private const string IndexUtilizationRatio = "IndexUtilizationRatio";

		/// <summary>
		/// Runs the rules after a statement of the session changed and returns the other
		/// statements whose alerts changed.
		/// </summary>
		public static IEnumerable<Statement> Analyze(Configuration configuration, LiveSession session, Statement statement)
		{
			var others = new List<Statement>();
			// With no configuration, or for any record kind other than an executed statement, no
			// rule runs.
			if (configuration == null || statement.Kind != MessageType.StatementExecuted)
				return others;
			// These first two rules run for relational and Cosmos statements alike; the rest
			// depend on whether Cosmos is set.
			SelectNPlusOne(configuration, session, statement, others);
			UnboundedResultSet(configuration, statement);
			if (statement.Cosmos == null)
			{
				TooManyDatabaseCalls(configuration, session, statement);
				ExcessiveNumberOfRows(configuration, statement);
				ImplicitTransaction(configuration, statement);
				CrossThreadSessionUsage(configuration, session, statement);
				LargeNumberOfWrites(configuration, session, statement);
			}
			else
			{
				StatusCode(configuration, statement);
				PartitionKey(configuration, statement);
				IndexUtilization(configuration, statement);
				FunctionsInFilter(configuration, statement);
			}
			// Only SelectNPlusOne adds to this list, and it never adds the statement that was
			// passed in.
			return others;
		}

		private static void SelectNPlusOne(Configuration configuration, LiveSession session, Statement statement, List<Statement> others)
		{
			if (statement.IsSelectStatement == false)
				return;
			// Statements group only by exact RawSql equality. With a threshold of 3, the fourth
			// identical select gives 4 > 3, and all four are raised.
			var same = session.Statements.Where(x => x.RawSql == statement.RawSql).ToArray();
			if (same.Length <= configuration.SelectNPlusOneThreshold)
				return;
			// Raise runs before the reference check, so the passed statement gets the alert too.
			// Statements that already had it are not returned, because Raise gives false for them.
			others.AddRange(same.Where(x => Raise(configuration, x, AlertInformation.SelectNPlusOne) && x != statement));
		}

		private static void UnboundedResultSet(Configuration configuration, Statement statement)
		{
			// Requiring tables keeps table-less selects such as "SELECT 1" out.
			if (statement.IsSelectStatement && statement.Tables.Length > 0 && RowLimit.IsMatch(statement.RawSql) == false)
				Raise(configuration, statement, AlertInformation.UnboundedResultSet);
		}

		private static void TooManyDatabaseCalls(Configuration configuration, LiveSession session, Statement statement)
		{
			// Counts the non-transaction statements up to this position, this one included. With a
			// threshold of 30, the 31st and later ones are raised; earlier statements are not
			// revisited.
			if (session.Statements.Count(x => x.IsTransaction == false && x.Position <= statement.Position) > configuration.TooManyDatabaseCallsThreshold)
				Raise(configuration, statement, AlertInformation.TooManyDatabaseCalls);
		}

		private static void ExcessiveNumberOfRows(Configuration configuration, Statement statement)
		{
			// Sums the rows of every result set; an empty array sums to 0 and never raises.
			if (statement.CountOfRows.Sum() > configuration.ExcessiveNumberOfRowsThreshold)
				Raise(configuration, statement, AlertInformation.ExcessiveNumberOfRowsWarning);
		}

		private static void ImplicitTransaction(Configuration configuration, Statement statement)
		{
			// A null isolation level is taken to mean no explicit transaction.
			if (statement.IsolationLevel == null)
				Raise(configuration, statement, AlertInformation.UseOfImplicitTransactionIsDiscouragedWarning);
		}

		private static void CrossThreadSessionUsage(Configuration configuration, LiveSession session, Statement statement)
		{
			// Only the statement being analyzed is raised, not earlier ones from before the second
			// thread appeared.
			if (session.Threads.Count > 1)
				Raise(configuration, statement, AlertInformation.CrossThreadSessionUsage);
		}

		private static void LargeNumberOfWrites(Configuration configuration, LiveSession session, Statement statement)
		{
			// The statement has to be a write itself, and it is included in the count of writes up
			// to its position.
			if (SqlAnalyzer.IsWrite(statement.RawSql) &&
				session.Statements.Count(x => x.Position <= statement.Position && SqlAnalyzer.IsWrite(x.RawSql)) > configuration.LargeNumberOfWritesThreshold)
				Raise(configuration, statement, AlertInformation.LargeNumberOfWrites);
		}

		private static void StatusCode(Configuration configuration, Statement statement)
		{
			var code = statement.Cosmos.StatusCode;
			// The specific codes are tested first, so 449 raises only RetryWith and not the
			// general alert too. Codes below 400 raise nothing.
			var alert = code == 408 ? AlertInformation.Cosmos.RequestTimeoutStatusCode
				: code == 409 ? AlertInformation.Cosmos.ConflictStatusCode
				: code == 413 ? AlertInformation.Cosmos.EntityTooLargeStatusCode
				: code == 449 ? AlertInformation.Cosmos.RetryWithStatusCode
				: code >= 400 ? AlertInformation.Cosmos.NonSuccessfulResponseStatusCode
				: null;
			if (alert != null)
				Raise(configuration, statement, alert);
		}

		private static void PartitionKey(Configuration configuration, Statement statement)
		{
			var cosmos = statement.Cosmos;
			// Only document resources are checked. Missing request headers count the same as an
			// empty partition key.
			if (cosmos.ResourceType != CosmosResourceType.Document || (cosmos.RequestHeaders != null && string.IsNullOrEmpty(cosmos.RequestHeaders.PartitionKey) == false))
				return;
			Raise(configuration, statement, cosmos.OperationType == CosmosOperationType.Query
				? AlertInformation.Cosmos.FavorQueriesWithPartitionKey
				: AlertInformation.Cosmos.ProvidePartitionKeyExplicitly);
		}

		private static void IndexUtilization(Configuration configuration, Statement statement)
		{
			var metrics = statement.Cosmos.ResponseHeaders == null ? null : statement.Cosmos.ResponseHeaders.QueryMetrics;
			double ratio;
			// Missing response headers, metrics or ratio key raise nothing.
			if (metrics == null || metrics.AllStats.TryGetValue(IndexUtilizationRatio, out ratio) == false)
				return;
			// Exactly 0 raises Zero. Otherwise a ratio under the threshold raises Low; with a
			// threshold of 0.5, a ratio of 0.2 raises Low.
			if (ratio == 0)
				Raise(configuration, statement, AlertInformation.Cosmos.ZeroIndexUtilizationRatio);
			else if (ratio < configuration.LowIndexUtilizationRatioThreshold)
				Raise(configuration, statement, AlertInformation.Cosmos.LowIndexUtilizationRatio);
		}

		private static void FunctionsInFilter(Configuration configuration, Statement statement)
		{
			if (statement.Cosmos.OperationType != CosmosOperationType.Query)
				return;
			// The four checks are independent, so one query can collect several of these alerts.
			var filter = Filter.Match(statement.RawSql).Value;
			if (UpperLower.IsMatch(filter))
				Raise(configuration, statement, AlertInformation.Cosmos.UpperLowerFunctionUsage);
			if (Contains.IsMatch(filter))
				Raise(configuration, statement, AlertInformation.Cosmos.ContainsFunctionUsage);
			if (StringFunction.IsMatch(filter))
				Raise(configuration, statement, AlertInformation.Cosmos.StringSystemFunctionThatDoesNotUtilizeIndex);
			if (MathFunction.IsMatch(filter))
				Raise(configuration, statement, AlertInformation.Cosmos.MathematicalSystemFunctionThatDoesNotUtilizeIndex);
		}

		/// <summary>
		/// Returns true only when the alert was newly added. Contains relies on
		/// AlertInformation.Equals, so it matches by title.
		/// </summary>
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
			// Only method names are compared; types, files and lines are not, so the same method
			// names in the same order count as the same stack.
			var frames = statement.StackTrace == null || statement.StackTrace.Frames == null
				? new string[0]
				: statement.StackTrace.Frames.Select(x => x.Method).ToArray();
			// An entry with a null Operation ignores the alert on every statement. Otherwise the
			// operation and the frames must both match, and a null frame list matches only
			// statements that have no frames.
			return configuration.IgnoredAlertsOnStatements.Any(x =>
				x.Alert == alert.Title &&
				(x.Operation == null ||
				 x.Operation == operation && (x.StackTraceFrames ?? new string[0]).SequenceEqual(frames)));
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
