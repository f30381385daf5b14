/*
 * Checks that BackendBridge dials a listening application, authenticates with the given password,
 * turns the records it receives into session and statement notifications, and hangs up on
 * DisposeOf. The test's TcpListener stands in for the application and speaks the wire protocol by
 * hand: each side first sends a version, then length-delimited MessageWrapper records. Dialing a
 * port with no listener must return Guid.Empty and report an error status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Google.Protobuf;
using HibernatingRhinos.Profiler.Appender.Channels;
using HibernatingRhinos.Profiler.Appender.Messages;
using HibernatingRhinos.Profiler.BackEnd;
using Xunit;
using MessageType = HibernatingRhinos.Profiler.Appender.Messages.MessageWrapper.Types.MessageType;

namespace HibernatingRhinos.Profiler.Tests
{
	/// <summary>
	/// A listener plays a profiled application that waits for the profiler to dial it.
	/// </summary>
	public class RemoteConnectionTests
	{
		private const string Session = "c3d0c6e8-0000-4000-8000-000000000001";

		[Fact]
		public void The_bridge_dials_sends_the_password_builds_sessions_from_the_records_and_DisposeOf_hangs_up()
		{
			// Port 0 lets the system pick a free port, which the bridge reads from LocalEndpoint.
			var application = new TcpListener(IPAddress.Loopback, 0);
			application.Start();
			var statuses = new List<string>();
			var disconnected = false;
			using (var bridge = new BackendBridge())
			{
				var id = bridge.Connect((IPEndPoint)application.LocalEndpoint, "production-secret", (message, isError) => statuses.Add(message + "|" + isError), () => disconnected = true);
				using (var client = application.AcceptTcpClient())
				{
					var stream = client.GetStream();
					AppenderVersion.ReadVersion(stream);
					var authenticate = MessageWrapper.Parser.ParseDelimitedFrom(stream);
					Assert.Equal(MessageType.Authenticate, authenticate.Type);
					Assert.Equal("production-secret", authenticate.Password);

					// The reply follows the same order as the bridge's request: version first,
					// then the records.
					AppenderVersion.WriteVersion(stream);
					new MessageWrapper { MessageId = "1", Type = MessageType.SessionOpened, SessionId = Session, Session = new SessionInfo { Name = "Orders" } }.WriteDelimitedTo(stream);
					new MessageWrapper { MessageId = "2", Type = MessageType.StatementExecuted, SessionId = Session, Statement = new StatementInfo { StatementId = "1", Sql = "SELECT 1" } }.WriteDelimitedTo(stream);
					// Both records must be flushed before waiting, or the notification with the
					// statement never arrives.
					stream.Flush();
					var notification = FakeAppender.WaitFor(bridge, n => FakeAppender.StatementCount(n) == 1);
					Assert.Equal("Orders", notification.ChangedSessions.Single().Name);
					Assert.Equal("SELECT 1", notification.ChangedStatements.Single().RawSql);

					bridge.DisposeOf(id);
					// A read of zero bytes means the bridge closed its end of the socket.
					Assert.Equal(0, stream.Read(new byte[1], 0, 1));
				}
				// A successful connect gives exactly one status, with an empty message and no
				// error, and DisposeOf does not call the disconnect callback.
				Assert.Equal(new[] { "|False" }, statuses);
				Assert.False(disconnected);

				statuses.Clear();
				// No one listens on a fresh free port, so the connect fails, returns an empty id
				// and reports one error status.
				Assert.Equal(Guid.Empty, bridge.Connect(new IPEndPoint(IPAddress.Loopback, FakeAppender.FreePort()), "production-secret", (message, isError) => statuses.Add(message + "|" + isError), () => { }));
				Assert.EndsWith("|True", statuses.Single());
			}
			application.Stop();
		}
	}
}
