/*
 * Tests BackendBridge as a whole: receiving FakeAppender records, serving notifications by etag,
 * saving a capture to a file and loading it back, reporting a failed load, and clearing sessions.
 * StartWithTwoSessions builds the shared fixture. Session A gets one fully described select and is
 * then closed, and session B gets one delete. Each test disposes the bridge that the fixture
 * returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using HibernatingRhinos.Profiler.Appender.Messages;
using HibernatingRhinos.Profiler.BackEnd;
using Xunit;
using MessageType = HibernatingRhinos.Profiler.Appender.Messages.MessageWrapper.Types.MessageType;

namespace HibernatingRhinos.Profiler.Tests
{
	public class BackendBridgeTests
	{
		private const string SessionA = "a1d0c6e8-0000-4000-8000-000000000001";
		private const string SessionB = "a1d0c6e8-0000-4000-8000-000000000002";

		/// <summary>
		/// Returns a started bridge that the caller must dispose. The wait also requires the
		/// delete's row counts, so the bridge is returned only after the records for the last
		/// statement have been applied.
		/// </summary>
		private static BackendBridge StartWithTwoSessions()
		{
			var bridge = new BackendBridge();
			var port = FakeAppender.FreePort();
			bridge.Start(port, null);
			using (var appender = new FakeAppender(port))
			{
				// Duration and row counts arrive as separate records keyed by StatementId "1"; the
				// test later reads them back on the same statement as Duration and CountOfRows.
				appender.Send(MessageType.SessionOpened, SessionA, m => m.Session = new SessionInfo { Name = "Orders", Url = "http://localhost/orders" })
					.Send(MessageType.StatementExecuted, SessionA, m => m.Statement = new StatementInfo
					{
						StatementId = "1",
						Sql = "SELECT * FROM Orders o JOIN Customers c ON o.CustomerId = c.Id WHERE o.Id = @p0",
						Parameters = { new ParameterInfo { Name = "@p0", Value = "42", Type = "Int32" } },
						StackTrace = new StackTraceRecord { Frames = { new StackFrameInfo { Type = "Shop.OrdersController", Method = "Index", Line = 12 } } }
					})
					.Send(MessageType.StatementDuration, SessionA, m => m.Duration = new DurationInfo { StatementId = "1", InDatabaseMs = 3, TotalMs = 5 })
					.Send(MessageType.StatementRowCount, SessionA, m => m.RowCount = new RowCountInfo { StatementId = "1", Counts = { 1, 4 } })
					.Send(MessageType.SessionClosed, SessionA)
					.Statement(SessionB, "2", "DELETE FROM Carts", 1, 2, 7);
			}
			FakeAppender.WaitFor(bridge, n => FakeAppender.StatementCount(n) == 2 && n.ChangedStatements.Any(s => s.RawSql == "DELETE FROM Carts" && s.CountOfRows.Length > 0));
			return bridge;
		}

		[Fact]
		public void Records_sent_after_the_version_header_build_sessions_and_statements()
		{
			using (var bridge = StartWithTwoSessions())
			{
				var notification = bridge.Notifications.GetBackendNotificationsSinceLastRequest(1);
				var session = notification.ChangedSessions.Single(x => x.InternalId == new Guid(SessionA));
				// Notifications carry statements apart from their sessions, so the test enqueues
				// them into the session before asking the session for snapshots.
				foreach (var statement in notification.ChangedStatements.Where(x => x.InternalSessionId == session.InternalId))
					session.Statements.Enqueue(statement);

				var snapshot = session.GetStatementsSnapshots().Single();
				Assert.Equal("http://localhost/orders", session.Url);
				Assert.Equal(1, session.StatementsCount);
				Assert.StartsWith("SELECT * FROM Orders", snapshot.RawSql);
				// Tables lists both tables named in the FROM and JOIN clauses, in the order they
				// appear.
				Assert.Equal(new[] { "Orders", "Customers" }, snapshot.Tables);
				Assert.Equal("@p0=42 (Int32)", string.Join(",", snapshot.Parameters.Select(x => x.Name + "=" + x.Value + " (" + x.Type + ")")));
				Assert.Equal(3, snapshot.Duration.InDatabase);
				Assert.Equal(5, snapshot.Duration.Value);
				Assert.Equal(new[] { 1, 4 }, snapshot.CountOfRows);
				Assert.Equal("Index", snapshot.StackTrace.Frames.Single().Method);
				Assert.True(snapshot.IsSelectStatement);
				Assert.Equal(1, snapshot.SessionStatementCount);
				// Asking with an etag past the latest one yields null, since nothing has changed
				// after it.
				Assert.Null(bridge.Notifications.GetBackendNotificationsSinceLastRequest(notification.Etag + 1));
			}
		}

		[Fact]
		public void A_saved_capture_loads_into_a_cleared_bridge_with_the_same_sessions_and_statements()
		{
			var file = Path.GetTempFileName();
			try
			{
				using (var bridge = StartWithTwoSessions())
				{
					// Etag 0 returns everything held; its Etag is kept so the reloaded data can be
					// fetched with before.Etag + 1, that is, only changes after it.
					var before = bridge.Notifications.GetBackendNotificationsSinceLastRequest(0);
					bridge.SaveToFile(file);
					bridge.Clear();
					Assert.Null(bridge.Notifications.GetBackendNotificationsSinceLastRequest(0).ChangedSessions);

					// StartLoadFromFile hands back a token. The test waits up to ten seconds for
					// every message to be processed, then reads the status by that token:
					// complete, no error, and the 8 messages this fixture produces.
					var token = bridge.StartLoadFromFile(file);
					Assert.True(bridge.EventsObserver.WaitForAllMessages(TimeSpan.FromSeconds(10)));
					var status = bridge.GetLoadFileStatus(token);
					Assert.True(status.Complete);
					Assert.Null(status.ExceptionMessage);
					Assert.Equal(8, status.NumberOfLoadedMessages);

					var after = bridge.Notifications.GetBackendNotificationsSinceLastRequest(before.Etag + 1);
					// Sessions are compared by id, name and open state, and statements by SQL,
					// duration and row counts, each in the same order before and after.
					Assert.Equal(before.ChangedSessions.Select(x => x.InternalId + x.Name + x.IsOpen), after.ChangedSessions.Select(x => x.InternalId + x.Name + x.IsOpen));
					Assert.Equal(before.ChangedStatements.Select(x => x.RawSql + x.Duration.Value + string.Join(",", x.CountOfRows)),
						after.ChangedStatements.Select(x => x.RawSql + x.Duration.Value + string.Join(",", x.CountOfRows)));
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void Loading_a_file_that_is_not_a_capture_completes_with_an_error()
		{
			// The file holds plain text, so the load must still complete, reporting its error in
			// ExceptionMessage instead of letting an exception escape.
			var file = Path.GetTempFileName();
			File.WriteAllText(file, "not a capture");
			using (var bridge = new BackendBridge())
			{
				var token = bridge.StartLoadFromFile(file);
				Assert.True(bridge.EventsObserver.WaitForAllMessages(TimeSpan.FromSeconds(10)));
				Assert.True(bridge.GetLoadFileStatus(token).Complete);
				Assert.NotNull(bridge.GetLoadFileStatus(token).ExceptionMessage);
			}
			File.Delete(file);
		}

		[Fact]
		public void ClearExcept_keeps_only_the_named_sessions_and_Clear_drops_all()
		{
			using (var bridge = StartWithTwoSessions())
			{
				// ClearExcept takes the ids to keep, so session A and its select go while session
				// B and its delete stay.
				bridge.ClearExcept(new[] { new Guid(SessionB) });
				var kept = bridge.Notifications.GetBackendNotificationsSinceLastRequest(0);
				Assert.Equal(new Guid(SessionB), kept.ChangedSessions.Single().InternalId);
				Assert.Equal("DELETE FROM Carts", kept.ChangedStatements.Single().RawSql);

				bridge.Clear();
				Assert.Null(bridge.Notifications.GetBackendNotificationsSinceLastRequest(0).ChangedSessions);
			}
		}
	}
}
