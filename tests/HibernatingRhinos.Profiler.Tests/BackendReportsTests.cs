/*
 * Tests the backend bridge end to end. Each test starts a BackendBridge on a free loopback port
 * and replays appender records over TCP through FakeAppender. It then polls until the bridge holds
 * the expected statements and reads one report snapshot. Capture builds a shared scenario of two
 * sessions, and most facts check how one report groups it. Query sends the three records of a
 * statement (executed, duration, row count), which all carry the same statement id so the bridge
 * can join them.
 */
using System;
using System.Linq;
using HibernatingRhinos.Profiler.Appender.CosmosDB.Integration;
using HibernatingRhinos.Profiler.Appender.Messages;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge.Cosmos;
using Xunit;
using MessageType = HibernatingRhinos.Profiler.Appender.Messages.MessageWrapper.Types.MessageType;

namespace HibernatingRhinos.Profiler.Tests
{
	public class BackendReportsTests
	{
		private const string SessionA = "b2d0c6e8-0000-4000-8000-00000000000a";
		private const string SessionB = "b2d0c6e8-0000-4000-8000-00000000000b";
		private const string SelectOrders = "SELECT * FROM Orders WHERE Id = @p0";

		/// <summary>
		/// The type, when given, becomes the only stack frame, with method "Index", so the
		/// by-method report names it "Type.Index". A null type sends no stack trace at all. Returns
		/// the appender so calls can chain.
		/// </summary>
		private static FakeAppender Query(FakeAppender appender, string session, string id, string sql, int ms, string type = null, params int[] rows)
		{
			return appender.Send(MessageType.StatementExecuted, session, m => m.Statement = new StatementInfo
				{
					StatementId = id,
					Sql = sql,
					StackTrace = type == null ? null : new StackTraceRecord { Frames = { new StackFrameInfo { Type = type, Method = "Index" } } }
				})
				.Send(MessageType.StatementDuration, session, m => m.Duration = new DurationInfo { StatementId = id, TotalMs = ms })
				.Send(MessageType.StatementRowCount, session, m => m.RowCount = new RowCountInfo { StatementId = id, Counts = { rows } });
		}

		/// <summary>
		/// Session A at /orders: a select, then an insert in a ReadCommitted transaction and two loaded
		/// orders. Session B at /carts: the same select and an error.
		/// </summary>
		private static BackendBridge Capture()
		{
			var bridge = new BackendBridge();
			var port = FakeAppender.FreePort();
			// The bridge must be listening before FakeAppender is built, because its constructor
			// connects at once.
			bridge.Start(port, null);
			// Disposing the appender closes the connection once every record has been written. The
			// wait below then gives the bridge time to process them.
			using (var appender = new FakeAppender(port))
			{
				appender.Send(MessageType.SessionOpened, SessionA, m => m.Session = new SessionInfo { Url = "/orders" });
				// The transaction begin is sent after statement 1, so only statement 2 runs inside
				// the ReadCommitted transaction.
				Query(appender, SessionA, "1", SelectOrders, 10, "Shop.OrdersController", 4)
					.Send(MessageType.TransactionBegin, SessionA, m => m.IsolationLevel = "ReadCommitted");
				Query(appender, SessionA, "2", "INSERT INTO Audit (Id) VALUES (@p0)", 3)
					.Send(MessageType.TransactionCommit, SessionA)
					.Send(MessageType.EntityLoaded, SessionA, m => m.Entity = new EntityInfo { Name = "Order", Identifier = "1" })
					.Send(MessageType.EntityLoaded, SessionA, m => m.Entity = new EntityInfo { Name = "Order", Identifier = "2" })
					.Send(MessageType.SessionOpened, SessionB, m => m.Session = new SessionInfo { Url = "/carts" });
				Query(appender, SessionB, "3", SelectOrders, 20, "Shop.CartsController", 2)
					.Send(MessageType.OrmError, SessionB, m => m.Error = "Could not load the cart");
			}
			// Six is the three queries plus the transaction begin, the commit and the error. The
			// other facts show that the bridge also turns each of those into a statement.
			FakeAppender.WaitFor(bridge, n => FakeAppender.StatementCount(n) == 6);
			return bridge;
		}

		[Fact]
		public void Unique_queries_join_the_same_sql_of_two_sessions_and_Clear_empties_them()
		{
			using (var bridge = Capture())
			{
				var rows = bridge.Reports.UniqueQueries.GetReportSnapshot();
				// Three rows: the shared select, the insert and the error. The transaction
				// statements are left out, as checked below.
				Assert.Equal(3, rows.Length);
				var select = rows[0];
				Assert.Equal(SelectOrders, select.RawSql);
				Assert.Equal(2, select.Count);
				// 15 is the mean of the select's two durations, (10 + 20) / 2.
				Assert.Equal(15, select.AverageDuration);
				// Sessions are listed in the order they first ran the select, A then B.
				Assert.Equal(new[] { new Guid(SessionA), new Guid(SessionB) }, select.RelatedSessions.Select(x => x.SessionId));
				Assert.DoesNotContain(rows, x => x.RawSql.Contains("transaction"));

				bridge.ClearExcept(new[] { new Guid(SessionB) });
				// Only session B is kept, so what remains is its select (count 1) and its error
				// (count 1), for a total of 2.
				Assert.Equal(2, bridge.Reports.UniqueQueries.GetReportSnapshot().Sum(x => x.Count));
				bridge.Clear();
				Assert.Empty(bridge.Reports.UniqueQueries.GetReportSnapshot());
			}
		}

		[Fact]
		public void Queries_by_url_group_by_the_sessions_url()
		{
			using (var bridge = Capture())
			{
				var groups = bridge.Reports.QueriesByUrl.GetReportSnapshot();
				// Groups come in the order their sessions were opened.
				Assert.Equal(new[] { "/orders", "/carts" }, groups.Select(x => x.Url));
				Assert.Equal(2, groups[0].Statements.Count());
				Assert.Equal(SelectOrders, groups[1].Statements.First().RawSql);
			}
		}

		[Fact]
		public void Queries_by_method_group_by_the_first_frame_of_the_stack_trace()
		{
			using (var bridge = Capture())
			{
				var groups = bridge.Reports.QueriesByMethod.GetReportSnapshot();
				// Each name joins the first frame's type and method. The insert has no stack
				// trace, so it forms no group.
				Assert.Equal(new[] { "Shop.OrdersController.Index", "Shop.CartsController.Index" }, groups.Select(x => x.FullName));
				Assert.Equal(SelectOrders, groups[0].Statements.Single().RawSql);
			}
		}

		[Fact]
		public void Queries_by_isolation_level_hold_only_the_statements_of_a_transaction()
		{
			using (var bridge = Capture())
			{
				// Single holds because the scenario has only one transaction.
				var group = bridge.Reports.QueriesByIsolationLevel.GetReportSnapshot().Single();
				Assert.Equal("ReadCommitted", group.IsolationLevel);
				Assert.StartsWith("INSERT INTO Audit", group.Statements.Single().RawSql);
			}
		}

		[Fact]
		public void Queries_by_table_group_by_each_table_a_statement_reads_or_writes()
		{
			using (var bridge = Capture())
			{
				var groups = bridge.Reports.QueriesByTable.GetReportSnapshot();
				// Table names are taken from the SQL: Orders from both selects and Audit from the
				// insert, in order of first appearance.
				Assert.Equal(new[] { "Orders", "Audit" }, groups.Select(x => x.Name));
				// The two identical selects merge into one row, so that row's Count is 2.
				Assert.Equal(2, groups[0].Statements.Single().Count);
			}
		}

		[Fact]
		public void Queries_by_alert_group_by_the_alerts_raised()
		{
			using (var bridge = Capture())
			{
				var group = bridge.Reports.QueriesByAlert.GetReportSnapshot().Single(x => x.Alert.Equals(AlertInformation.OrmError));
				// The error record shows up in the group as a statement whose RawSql is the error
				// text.
				Assert.Equal("Could not load the cart", group.Statements.Single().RawSql);
			}
		}

		[Fact]
		public void Cosmos_operations_carry_their_request_charge_and_order_by_duration_and_by_it()
		{
			using (var bridge = new BackendBridge())
			{
				var port = FakeAppender.FreePort();
				bridge.Start(port, null);
				using (var appender = new FakeAppender(port))
				{
					// Each tuple is name, milliseconds and request charge. "slow" takes longer but
					// costs less, so the two orderings checked below disagree.
					foreach (var operation in new[] { Tuple.Create("slow", 50, 1.0), Tuple.Create("costly", 5, 9.0) })
					{
						appender.Send(MessageType.StatementExecuted, SessionA, m => m.Statement = new StatementInfo
							{
								StatementId = operation.Item1,
								Sql = operation.Item1,
								Cosmos = new CosmosOperation { OperationType = CosmosOperationType.Query, ResponseHeaders = new CosmosResponseHeaders { RequestCharge = operation.Item3 } }
							})
							.Send(MessageType.StatementDuration, SessionA, m => m.Duration = new DurationInfo { StatementId = operation.Item1, TotalMs = operation.Item2 });
					}
				}
				// Execution and duration arrive as separate records, so the wait holds until both
				// operations have a duration.
				var notification = FakeAppender.WaitFor(bridge, n => n.ChangedStatements != null && n.ChangedStatements.Count(x => x.Duration.Value != null) == 2);
				// The charges are sorted before comparing, because the order of statements in the
				// notification is not checked.
				Assert.Equal(new double?[] { 1, 9 }, notification.ChangedStatements.Select(x => ((CosmosRequestOperationSnapshot)x.CreateSnapshot()).RequestCharge).OrderBy(x => x));

				var expensive = bridge.Reports.ExpensiveRequests.GetReportSnapshot();
				// Both lists are highest first: "slow" leads by duration (50 against 5), "costly"
				// leads by charge (9 against 1).
				Assert.Equal(new[] { "slow", "costly" }, expensive.ExpensiveRequestsByDuration.Select(x => x.ShortRequestInfo));
				Assert.Equal(new[] { "costly", "slow" }, expensive.ExpensiveRequestsByRequestCharge.Select(x => x.ShortRequestInfo));
				// "costly" ran once, so its average charge is its single charge, 9.
				Assert.Equal(9, expensive.ExpensiveRequestsByRequestCharge.First().AverageRequestCharge);
			}
		}
	}
}
