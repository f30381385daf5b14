/*
 * An alert that the backend raises on a statement. Its title is its identity: two alerts with
 * the same title are the same alert, so alerts can key dictionaries across snapshots. A title may
 * hold [[token]]s, which the client translates for the current profile; the help topic is the
 * alert's page under the profile's help address.
 */
using System;

namespace HibernatingRhinos.Profiler.BackEnd
{
	/// <summary>
	/// Instances compare by title alone, so an alert that differs only in Severity, HelpTopic or
	/// AdditionalInfo still counts as equal, and a statement's alert list, which is checked with
	/// Contains, will not take it a second time.
	/// </summary>
	[Serializable]
	public class AlertInformation
	{
		/// <summary>
		/// AlertRules.IsIgnored matches this text against the alert names in the configuration's
		/// ignored entries, so changing a title makes entries that name the old text stop matching.
		/// </summary>
		public string Title { get; set; }
		/// <summary>
		/// Error and PotentialIssue are the only severities the shown alerts use; severity takes no
		/// part in equality.
		/// </summary>
		public Severity Severity { get; set; }
		/// <summary>
		/// A relative topic such as "error/detected" or "select-n-plus-one", not a full address.
		/// </summary>
		public string HelpTopic { get; set; }
		/// <summary>
		/// The Alert factory never sets this, so it is null on every shared instance below.
		/// </summary>
		public string AdditionalInfo { get; set; }

		/// <summary>
		/// Each field is one object, shared by every statement that raises it because Raise adds
		/// the instance itself; the setters are public, so setting a property on one of these
		/// changes it on every statement that holds it.
		/// </summary>
		public static readonly AlertInformation OrmError = Alert("An error was detected", Severity.Error, "error/detected");
		public static readonly AlertInformation SelectNPlusOne = Alert("SELECT N+1", Severity.Error, "select-n-plus-one");
		public static readonly AlertInformation TooManyDatabaseCalls = Alert("Too many database calls per [[session]]", Severity.Error, "too-many-database-calls");
		public static readonly AlertInformation UnboundedResultSet = Alert("Unbounded result set", Severity.PotentialIssue, "unbounded-result-set");
		public static readonly AlertInformation ExcessiveNumberOfRowsWarning = Alert("Excessive number of rows returned", Severity.Error, "excessive-number-of-rows");
		public static readonly AlertInformation UseOfImplicitTransactionIsDiscouragedWarning = Alert("Use of implicit transactions is discouraged", Severity.PotentialIssue, "implicit-transactions");
		public static readonly AlertInformation CrossThreadSessionUsage = Alert("One [[session]] used from more than one thread", Severity.Error, "cross-thread-session-usage");
		public static readonly AlertInformation LargeNumberOfWrites = Alert("Large number of writes per [[session]]", Severity.PotentialIssue, "large-number-of-writes");

		/// <summary>
		/// AlertRules raises these only on statements whose Cosmos part is set. Their titles must
		/// differ from the outer ones and from each other, or equality would merge the alerts.
		/// </summary>
		public static class Cosmos
		{
			public static readonly AlertInformation ProvidePartitionKeyExplicitly = Alert("Provide the partition key explicitly", Severity.PotentialIssue, "provide-partition-key-explicitly");
			public static readonly AlertInformation FavorQueriesWithPartitionKey = Alert("Favor queries with a partition key", Severity.PotentialIssue, "favor-queries-with-partition-key");
			public static readonly AlertInformation ZeroIndexUtilizationRatio = Alert("Query that uses no index", Severity.Error, "zero-index-utilization");
			public static readonly AlertInformation LowIndexUtilizationRatio = Alert("Query with low index utilization", Severity.PotentialIssue, "low-index-utilization");
			/// <summary>
			/// AlertRules uses this for any status of 400 or more that has no alert of its own, for
			/// example 404; 408, 409, 413 and 449 get the specific alerts below instead.
			/// </summary>
			public static readonly AlertInformation NonSuccessfulResponseStatusCode = Alert("Unsuccessful response status code", Severity.Error, "non-successful-status-code");
			public static readonly AlertInformation RequestTimeoutStatusCode = Alert("Request timeout (408)", Severity.Error, "request-timeout-status-code");
			public static readonly AlertInformation ConflictStatusCode = Alert("Conflict (409)", Severity.Error, "conflict-status-code");
			public static readonly AlertInformation EntityTooLargeStatusCode = Alert("Entity too large (413)", Severity.Error, "entity-too-large-status-code");
			public static readonly AlertInformation RetryWithStatusCode = Alert("Retry with (449)", Severity.Error, "retry-with-status-code");
			public static readonly AlertInformation UpperLowerFunctionUsage = Alert("UPPER or LOWER in a filter", Severity.PotentialIssue, "upper-lower-function-usage");
			public static readonly AlertInformation ContainsFunctionUsage = Alert("CONTAINS in a filter", Severity.PotentialIssue, "contains-function-usage");
			public static readonly AlertInformation StringSystemFunctionThatDoesNotUtilizeIndex = Alert("String function that uses no index in a filter", Severity.PotentialIssue, "string-function-without-index");
			public static readonly AlertInformation MathematicalSystemFunctionThatDoesNotUtilizeIndex = Alert("Mathematical function that uses no index in a filter", Severity.PotentialIssue, "mathematical-function-without-index");
		}

		/// <summary>
		/// AdditionalInfo is left null here.
		/// </summary>
		private static AlertInformation Alert(string title, Severity severity, string helpTopic)
		{
			return new AlertInformation { Title = title, Severity = severity, HelpTopic = helpTopic };
		}

		/// <summary>
		/// A null argument or one of another type gives false; two alerts whose titles are both
		/// null compare equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as AlertInformation;
			return other != null && other.Title == Title;
		}

		/// <summary>
		/// A null title hashes to 0, which keeps the hash consistent with Equals for such alerts.
		/// </summary>
		public override int GetHashCode()
		{
			return Title == null ? 0 : Title.GetHashCode();
		}
	}
}
