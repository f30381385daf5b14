/*
 * Checks the backend's alert rules end to end. Each test starts a BackendBridge on a free port,
 * feeds it records through a FakeAppender, waits for the resulting notification and compares the
 * alert titles found on each statement. Capture ends every batch with a marker session, 99, and
 * waits until that session appears. Of then picks one session's SQL statements. Both Titles
 * overloads reduce alerts to a sorted, comma-joined string, so expected and actual alerts compare
 * regardless of their order.
 */
using System;
using System.Linq;
using HibernatingRhinos.Profiler.Appender.CosmosDB.Integration;
using HibernatingRhinos.Profiler.Appender.Messages;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding;
using HibernatingRhinos.Profiler.BackEnd.Settings;
using Xunit;
using MessageType = HibernatingRhinos.Profiler.Appender.Messages.MessageWrapper.Types.MessageType;

namespace HibernatingRhinos.Profiler.Tests
{
	public class AlertRulesTests
	{
		/// <summary>
		/// Makes a session id whose first Guid field is n and whose other fields are zero, so S(1)
		/// is 00000001-0000-0000-0000-000000000000; the same n always gives the same string, which
		/// Of and Capture parse back into a Guid.
		/// </summary>
		private static string S(int n)
		{
			return new Guid(n, 0, 0, new byte[8]).ToString();
		}

		/// <summary>
		/// Sends the records, then a session of its own, and returns the statements of the given
		/// session once that last session arrived (the bridge reads one connection in order).
		/// </summary>
		private static Statement[] Capture(Configuration configuration, Action<FakeAppender> send)
		{
			using (var bridge = new BackendBridge { Configuration = configuration })
			{
				var port = FakeAppender.FreePort();
				bridge.Start(port, null);
				using (var appender = new FakeAppender(port))
				{
					send(appender);
					appender.Send(MessageType.SessionOpened, S(99));
				}
				// Statements are sorted by Position, so indexes such as [0] and [1] in the tests
				// follow that order.
				return FakeAppender.WaitFor(bridge, n => n.ChangedSessions != null && n.ChangedSessions.Any(x => x.InternalId == new Guid(S(99))))
					.ChangedStatements.OrderBy(x => x.Position).ToArray();
			}
		}

		private static Statement[] Of(Statement[] statements, int session)
		{
			// Transaction records also come back as statements, with IsTransaction set; they are
			// dropped here so that counts and indexes refer to SQL statements only.
			return statements.Where(x => x.InternalSessionId == new Guid(S(session)) && x.IsTransaction == false).ToArray();
		}

		private static string Titles(Statement statement)
		{
			return string.Join(", ", statement.Alerts.Select(x => x.Title).OrderBy(x => x));
		}

		/// <summary>
		/// Nulls are skipped, so a case that expects no alert and passes null yields the empty
		/// string, which is what a statement without alerts gives.
		/// </summary>
		private static string Titles(params AlertInformation[] alerts)
		{
			return string.Join(", ", alerts.Where(x => x != null).Select(x => x.Title).OrderBy(x => x));
		}

		[Theory]
		[InlineData(2, false)]
		[InlineData(3, true)]
		public void Repeats_raise_SelectNPlusOne_TooManyDatabaseCalls_and_LargeNumberOfWrites_only_past_their_thresholds(int count, bool raised)
		{
			// Every threshold is 2, so the InlineData pairs (2, false) and (3, true) pin the
			// boundary: two repeats raise nothing and three raise all three alerts.
			var configuration = new Configuration { SelectNPlusOneThreshold = 2, TooManyDatabaseCallsThreshold = 2, LargeNumberOfWritesThreshold = 2 };
			var statements = Capture(configuration, appender =>
			{
				appender.Send(MessageType.TransactionBegin, S(1));
				for (var i = 0; i < count; i++)
				{
					// Each loop turn sends one identical select to session 1 and one identical
					// update to session 2, under distinct statement ids.
					appender.Statement(S(1), "s" + i, "SELECT TOP 1 * FROM Orders WHERE Id = @p0", 1, 1, 1);
					appender.Statement(S(2), "w" + i, "UPDATE Orders SET Total = @p0", 1, 1, 1);
				}
			});

			var selects = Of(statements, 1);
			var writes = Of(statements, 2);
			// When the alert is raised, the test expects SelectNPlusOne on the first select as
			// well, not only on the statement that passed the threshold.
			Assert.Equal(raised, selects.First().Alerts.Contains(AlertInformation.SelectNPlusOne));
			Assert.Equal(raised, selects.Last().Alerts.Contains(AlertInformation.TooManyDatabaseCalls));
			Assert.Equal(raised, writes.Last().Alerts.Contains(AlertInformation.LargeNumberOfWrites));
			Assert.DoesNotContain(AlertInformation.SelectNPlusOne, writes.Last().Alerts);
		}

		[Fact]
		public void Unbounded_results_excessive_rows_implicit_transactions_and_cross_thread_sessions_are_raised_only_where_they_occur()
		{
			var statements = Capture(new Configuration(), appender =>
			{
				// Session 1 runs an unlimited select outside a transaction. Session 2 runs a
				// row-limited query inside a committed transaction. The last arguments differ,
				// 1001 against 1000, and only session 1 expects ExcessiveNumberOfRowsWarning.
				appender.Statement(S(1), "1", "SELECT * FROM Orders", 1, 1, 1001);
				appender.Send(MessageType.TransactionBegin, S(2), m => m.IsolationLevel = "ReadCommitted")
					.Statement(S(2), "2", "SELECT * FROM Orders ORDER BY Id OFFSET 0 ROWS FETCH NEXT 10 ROWS ONLY", 1, 1, 1000)
					.Send(MessageType.TransactionCommit, S(2));
				// Session 3 gets the same DELETE from threads 1 and 2. The first carries only the
				// implicit-transaction warning, and the second, arriving on another thread, also
				// carries CrossThreadSessionUsage.
				foreach (var thread in new[] { 1, 2 })
					appender.Send(MessageType.StatementExecuted, S(3), m =>
					{
						m.ThreadId = thread;
						m.Statement = new StatementInfo { StatementId = "t" + thread, Sql = "DELETE FROM Carts" };
					});
			});

			var implicitTransaction = AlertInformation.UseOfImplicitTransactionIsDiscouragedWarning;
			Assert.Equal(Titles(AlertInformation.UnboundedResultSet, AlertInformation.ExcessiveNumberOfRowsWarning, implicitTransaction), Titles(Of(statements, 1).Single()));
			Assert.Equal("", Titles(Of(statements, 2).Single()));
			Assert.Equal(Titles(implicitTransaction), Titles(Of(statements, 3)[0]));
			Assert.Equal(Titles(implicitTransaction, AlertInformation.CrossThreadSessionUsage), Titles(Of(statements, 3)[1]));
		}

		[Fact]
		public void Cosmos_rules_raise_on_failed_status_codes_missing_partition_keys_unused_indexes_and_functions_in_filters()
		{
			// Each tuple holds a status code, SQL text, operation type, index utilization ratio
			// and expected alert. A leading "no partition key" marker is stripped before sending
			// and makes the partition key empty. A ratio of -1 means no ratio metric is sent.
			var cases = new[]
			{
				Tuple.Create(200, "", CosmosOperationType.Read, -1.0, (AlertInformation)null),
				Tuple.Create(408, "", CosmosOperationType.Read, -1.0, AlertInformation.Cosmos.RequestTimeoutStatusCode),
				Tuple.Create(409, "", CosmosOperationType.Create, -1.0, AlertInformation.Cosmos.ConflictStatusCode),
				Tuple.Create(413, "", CosmosOperationType.Create, -1.0, AlertInformation.Cosmos.EntityTooLargeStatusCode),
				Tuple.Create(449, "", CosmosOperationType.Replace, -1.0, AlertInformation.Cosmos.RetryWithStatusCode),
				Tuple.Create(500, "", CosmosOperationType.Read, -1.0, AlertInformation.Cosmos.NonSuccessfulResponseStatusCode),
				Tuple.Create(200, "no partition key", CosmosOperationType.Read, -1.0, AlertInformation.Cosmos.ProvidePartitionKeyExplicitly),
				Tuple.Create(200, "no partition key SELECT TOP 5 * FROM c", CosmosOperationType.Query, -1.0, AlertInformation.Cosmos.FavorQueriesWithPartitionKey),
				Tuple.Create(200, "SELECT * FROM c", CosmosOperationType.Query, -1.0, AlertInformation.UnboundedResultSet),
				Tuple.Create(200, "SELECT TOP 5 * FROM c", CosmosOperationType.Query, 0.0, AlertInformation.Cosmos.ZeroIndexUtilizationRatio),
				Tuple.Create(200, "SELECT TOP 6 * FROM c", CosmosOperationType.Query, 0.3, AlertInformation.Cosmos.LowIndexUtilizationRatio),
				Tuple.Create(200, "SELECT TOP 7 * FROM c", CosmosOperationType.Query, 0.9, (AlertInformation)null),
				Tuple.Create(200, "SELECT TOP 5 UPPER(c.name) FROM c WHERE c.id = @id", CosmosOperationType.Query, -1.0, (AlertInformation)null),
				Tuple.Create(200, "SELECT TOP 5 * FROM c WHERE LOWER(c.name) = @name", CosmosOperationType.Query, -1.0, AlertInformation.Cosmos.UpperLowerFunctionUsage),
				Tuple.Create(200, "SELECT TOP 5 * FROM c WHERE CONTAINS(c.name, @name)", CosmosOperationType.Query, -1.0, AlertInformation.Cosmos.ContainsFunctionUsage),
				Tuple.Create(200, "SELECT TOP 5 * FROM c WHERE ENDSWITH(c.name, @name)", CosmosOperationType.Query, -1.0, AlertInformation.Cosmos.StringSystemFunctionThatDoesNotUtilizeIndex),
				Tuple.Create(200, "SELECT TOP 5 * FROM c WHERE ABS(c.total) > 1", CosmosOperationType.Query, -1.0, AlertInformation.Cosmos.MathematicalSystemFunctionThatDoesNotUtilizeIndex),
			};
			// Only session 1 is kept, in position order, so each statement lines up with the case
			// at the same index in the final element-by-element comparison.
			var statements = Of(Capture(new Configuration(), appender =>
			{
				foreach (var c in cases)
				{
					var metrics = new QueryMetrics();
					// A ratio of 0.0 must still be sent to raise ZeroIndexUtilizationRatio, hence
					// >= rather than >.
					if (c.Item4 >= 0)
						metrics.AllStats["IndexUtilizationRatio"] = c.Item4;
					appender.Send(MessageType.StatementExecuted, S(1), m => m.Statement = new StatementInfo
					{
						Sql = c.Item2.Replace("no partition key", "").Trim(),
						Cosmos = new CosmosOperation
						{
							OperationType = c.Item3,
							ResourceType = CosmosResourceType.Document,
							CollectionName = "orders",
							StatusCode = c.Item1,
							RequestHeaders = new CosmosRequestHeaders { PartitionKey = c.Item2.StartsWith("no partition key") ? "" : "[\"p\"]" },
							ResponseHeaders = new CosmosResponseHeaders { QueryMetrics = metrics }
						}
					});
				}
			}), 1);

			Assert.Equal(cases.Select(x => Titles(x.Item5)), statements.Select(Titles));
		}

		[Fact]
		public void Ignored_alerts_are_not_raised_again_here_or_everywhere_and_infrastructure_frames_are_left_out()
		{
			// Frames typed in Shop.Data count as infrastructure and should be dropped, leaving
			// only the controller frame. Implicit-transaction warnings are ignored on every
			// statement from the start, which leaves UnboundedResultSet as the only alert.
			var configuration = new Configuration { InfrastructureNamespaces = new[] { "Shop.Data" } };
			configuration.IgnoredAlertsOnStatements.Add(new IgnoredAlertInfo { Alert = AlertInformation.UseOfImplicitTransactionIsDiscouragedWarning.Title });
			using (var bridge = new BackendBridge { Configuration = configuration })
			{
				var port = FakeAppender.FreePort();
				bridge.Start(port, null);
				using (var appender = new FakeAppender(port))
				{
					// Every send uses the same SQL and the same repository frame; only the
					// controller method differs, so statements differ only in the frame the ignore
					// entry matches against.
					Action<string, string> send = (id, method) => appender.Send(MessageType.StatementExecuted, S(1), m => m.Statement = new StatementInfo
					{
						StatementId = id,
						Sql = "SELECT * FROM Orders",
						StackTrace = new StackTraceRecord { Frames = { new StackFrameInfo { Type = "Shop.Data.Repository", Method = "Load" }, new StackFrameInfo { Type = "Shop.OrdersController", Method = method } } }
					});
					send("1", "Index");
					// The test waits for the first statement before adding the ignore entry, so
					// that entry cannot affect statement 1.
					var first = FakeAppender.WaitFor(bridge, n => FakeAppender.StatementCount(n) == 1).ChangedStatements.Single();
					Assert.Equal(Titles(AlertInformation.UnboundedResultSet), Titles(first));
					Assert.Equal("Index", first.StackTrace.Frames.Single().Method);

					// What the client's StatementAlert.IgnoreAlert adds for a SQL statement.
					configuration.IgnoredAlertsOnStatements.Add(new IgnoredAlertInfo
					{
						Alert = first.Alerts.Single().Title,
						Operation = first.RawSql,
						StackTraceFrames = first.StackTrace.Frames.Select(x => x.Method).ToArray()
					});
					// Statement 2 repeats the ignored operation and method, so it should carry no
					// alert; statement 3 differs only in its method, Details, so the ignore does
					// not match it.
					send("2", "Index");
					send("3", "Details");
					var statements = FakeAppender.WaitFor(bridge, n => FakeAppender.StatementCount(n) == 3).ChangedStatements.OrderBy(x => x.Position).ToArray();
					Assert.Equal("", Titles(statements[1]));
					Assert.Equal(Titles(AlertInformation.UnboundedResultSet), Titles(statements[2]));
					// The session's aggregated count for UnboundedResultSet is 2, from statements
					// 1 and 3; the ignored statement 2 is not counted.
					Assert.Equal(2, bridge.Notifications.GetSessionUsageSnapshot(new Guid(S(1))).AggregatedAlerts[AlertInformation.UnboundedResultSet]);
				}
			}
		}
	}
}
