/*
 * Stands in for a profiled application's appender in the tests. The constructor connects to a
 * bridge on the loopback address and writes the version header. Send then writes one
 * length-delimited protobuf record per call and returns the appender so calls can chain. FreePort
 * finds a port for a test to start the bridge on. WaitFor polls the bridge's notifications until a
 * condition holds.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Google.Protobuf;
using HibernatingRhinos.Profiler.Appender.Channels;
using HibernatingRhinos.Profiler.Appender.Messages;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using MessageType = HibernatingRhinos.Profiler.Appender.Messages.MessageWrapper.Types.MessageType;

namespace HibernatingRhinos.Profiler.Tests
{
	/// <summary>
	/// Plays a profiled application's appender: connects to a listening bridge and sends records.
	/// </summary>
	public class FakeAppender : IDisposable
	{
		private readonly TcpClient client = new TcpClient();
		private readonly NetworkStream stream;

		public FakeAppender(int port)
		{
			client.Connect(IPAddress.Loopback, port);
			stream = client.GetStream();
			// The version header has to precede every message on the stream.
			AppenderVersion.WriteVersion(stream);
		}

		public static int FreePort()
		{
			// Port 0 lets the system choose a free port. The listener is stopped so the bridge can
			// bind that port.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public FakeAppender Send(MessageType type, string session, Action<MessageWrapper> fill = null)
		{
			// A missing session becomes an empty string, since protobuf string fields do not
			// accept null.
			var message = new MessageWrapper { MessageId = Guid.NewGuid().ToString(), Type = type, SessionId = session ?? "" };
			fill?.Invoke(message);
			// Each record is length-prefixed and flushed at once, so the bridge can read it
			// without waiting for more.
			message.WriteDelimitedTo(stream);
			stream.Flush();
			return this;
		}

		/// <summary>
		/// Sends the three records of one statement under the same id, with separate database and
		/// total durations.
		/// </summary>
		public FakeAppender Statement(string session, string id, string sql, int inDatabase, int total, params int[] rows)
		{
			return Send(MessageType.StatementExecuted, session, m => m.Statement = new StatementInfo { StatementId = id, Sql = sql })
				.Send(MessageType.StatementDuration, session, m => m.Duration = new DurationInfo { StatementId = id, InDatabaseMs = inDatabase, TotalMs = total })
				.Send(MessageType.StatementRowCount, session, m => m.RowCount = new RowCountInfo { StatementId = id, Counts = { rows } });
		}

		public void Dispose()
		{
			client.Close();
		}

		/// <summary>
		/// Polls the bridge until what it holds satisfies the condition, and returns it.
		/// </summary>
		public static BackendNotification WaitFor(BackendBridge bridge, Func<BackendNotification, bool> condition)
		{
			// 200 polls 25 ms apart allow roughly five seconds before the timeout.
			for (var i = 0; i < 200; i++)
			{
				// Asking since 0 returns everything the bridge holds, not just the changes since
				// the last poll.
				var notification = bridge.Notifications.GetBackendNotificationsSinceLastRequest(0);
				if (notification != null && condition(notification))
					return notification;
				Thread.Sleep(25);
			}
			throw new TimeoutException("The bridge did not get the records.");
		}

		public static int StatementCount(BackendNotification notification)
		{
			return notification.ChangedStatements == null ? 0 : notification.ChangedStatements.Length;
		}
	}
}
