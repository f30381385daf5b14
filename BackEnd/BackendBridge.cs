/*
 * The client's way into the backend. It listens for appenders on a TCP port, dials profiled
 * applications that wait for the profiler, and replays capture files; all of them feed the same
 * records into one model, which the client polls through Notifications. What the model holds can
 * be saved as a capture, cleared, or cleared but for some sessions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Google.Protobuf;
using HibernatingRhinos.Profiler.Appender.Channels;
using HibernatingRhinos.Profiler.Appender.Messages;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.Exceptions;
using HibernatingRhinos.Profiler.BackEnd.Infrastructure;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.BackEnd.Settings;
using log4net;
using MessageType = HibernatingRhinos.Profiler.Appender.Messages.MessageWrapper.Types.MessageType;

namespace HibernatingRhinos.Profiler.BackEnd
{
	public class BackendBridge : IBackendBridge
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(BackendBridge));
		private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(15);

		private readonly ModelBuilder model = new ModelBuilder();
		private readonly CaptureSpool spool = new CaptureSpool();
		private readonly Dictionary<Guid, IDisposable> links = new Dictionary<Guid, IDisposable>();
		private readonly Dictionary<Guid, LoadFileStatus> loads = new Dictionary<Guid, LoadFileStatus>();

		public BackendBridge()
		{
			Notifications = new BackendNotifications(model);
			EventsObserver = new EventsObserver();
			Configuration = new Configuration();
			Reports = new BackendReports(model);
		}

		public BackendNotifications Notifications { get; private set; }
		public EventsObserver EventsObserver { get; private set; }
		public BackendReports Reports { get; private set; }
		public ConnectionInfo ConnectionInfo { get; set; }

		public Configuration Configuration
		{
			get { return model.Configuration; }
			set { model.Configuration = value; }
		}

		public void RefreshConfiguration(Configuration configuration)
		{
			Configuration = configuration;
		}

		/// <summary>
		/// Nothing needs to happen before the first record: the model and the capture are made
		/// as records arrive.
		/// </summary>
		public void Initialize()
		{
		}

		/// <summary>
		/// Listens on the port for appenders. When another instance of the profiler holds the port,
		/// it is handed the context file and asked to come to the front.
		/// </summary>
		public Guid Start(int port, string contextFile)
		{
			var listener = new TcpListener(IPAddress.Any, port);
			try
			{
				listener.Start();
			}
			catch (SocketException e)
			{
				if (e.SocketErrorCode == SocketError.AddressAlreadyInUse && HandOver(port, contextFile))
					throw new AnotherApplicationIsAlreadyRunningAndControlWasMovedToItException("Another instance listens on port " + port + ".");
				throw new CouldNotActivateAnotherApplicationInstanceException("Could not listen on port " + port + ".", e);
			}
			var id = AddLink(new Link(listener.Stop));
			StartThread("Listener " + port, () =>
			{
				while (true)
				{
					TcpClient client;
					try
					{
						client = listener.AcceptTcpClient();
					}
					catch (Exception e)
					{
						Log.Debug("Stopped listening on port " + port, e);
						return;
					}
					StartThread("Appender connection", () =>
					{
						using (client)
							ReadRecords(client.GetStream(), false, null);
					});
				}
			});
			return id;
		}

		private static bool HandOver(int port, string contextFile)
		{
			try
			{
				using (var client = new TcpClient())
				{
					client.Connect(IPAddress.Loopback, port);
					var stream = client.GetStream();
					AppenderVersion.WriteVersion(stream);
					new MessageWrapper
					{
						MessageId = Guid.NewGuid().ToString(),
						Type = MessageType.ActivateInstance,
						ContextFile = contextFile ?? ""
					}.WriteDelimitedTo(stream);
					stream.Flush();
					return true;
				}
			}
			catch (Exception e)
			{
				Log.Debug("Could not hand over to the program on port " + port, e);
				return false;
			}
		}

		/// <summary>
		/// Dials a profiled application that waits for the profiler, sends it the password and
		/// reads its records until the link drops (then onDisconnected runs) or DisposeOf closes
		/// it. Returns Guid.Empty after reporting through status when it cannot connect.
		/// </summary>
		public Guid Connect(IPEndPoint endpoint, string password, Action<string, bool> status, Action onDisconnected)
		{
			var client = new TcpClient();
			Stream stream;
			try
			{
				if (client.ConnectAsync(endpoint.Address, endpoint.Port).Wait(ConnectTimeout) == false)
					throw new TimeoutException("Could not connect to " + endpoint + " within " + ConnectTimeout.TotalSeconds + " seconds.");
				stream = client.GetStream();
				AppenderVersion.WriteVersion(stream);
				new MessageWrapper
				{
					MessageId = Guid.NewGuid().ToString(),
					Type = MessageType.Authenticate,
					Password = password ?? ""
				}.WriteDelimitedTo(stream);
				stream.Flush();
			}
			catch (Exception e)
			{
				client.Close();
				status((e is AggregateException ? e.InnerException : e).Message, true);
				return Guid.Empty;
			}
			var id = AddLink(new Link(client.Close));
			status("", false);
			StartThread("Connection to " + endpoint, () =>
			{
				ReadRecords(stream, true, null);
				client.Close();
				if (RemoveLink(id))
					onDisconnected();
			});
			return id;
		}

		/// <summary>
		/// Closes a listener or a link to a profiled application; an unknown id does nothing.
		/// </summary>
		public void DisposeOf(Guid id)
		{
			IDisposable link;
			lock (links)
			{
				if (links.TryGetValue(id, out link) == false)
					return;
				links.Remove(id);
			}
			link.Dispose();
		}

		public Guid StartLoadFromFile(string path)
		{
			var token = Guid.NewGuid();
			var status = new LoadFileStatus();
			lock (loads)
				loads[token] = status;
			EventsObserver.Begin();
			StartThread("Loading " + path, () =>
			{
				try
				{
					using (var file = File.OpenRead(path))
						ReadRecords(file, false, status);
				}
				catch (Exception e)
				{
					status.ExceptionMessage = e.Message;
				}
				finally
				{
					status.Complete = true;
					EventsObserver.End();
				}
			});
			return token;
		}

		public LoadFileStatus GetLoadFileStatus(Guid token)
		{
			lock (loads)
				return loads[token];
		}

		public void SaveToFile(string path)
		{
			spool.SaveTo(path);
		}

		public void Clear()
		{
			ClearExcept(new Guid[0]);
		}

		public void ClearExcept(Guid[] sessionIds)
		{
			spool.Keep(model.ClearExcept(sessionIds));
		}

		public void DeleteTempFile()
		{
			spool.Delete();
		}

		public void Dispose()
		{
			IDisposable[] all;
			lock (links)
			{
				all = links.Values.ToArray();
				links.Clear();
			}
			foreach (var link in all)
				link.Dispose();
			DeleteTempFile();
		}

		/// <summary>
		/// Feeds the records of one stream into the model. A load rethrows what went wrong; a
		/// connection ends quietly. The applications that the stream attached are detached at its end.
		/// </summary>
		private void ReadRecords(Stream stream, bool isProductionProfiling, LoadFileStatus load)
		{
			var attached = new List<Guid>();
			try
			{
				foreach (var message in MessageStream.Read(stream))
				{
					Receive(message, isProductionProfiling, attached);
					if (load != null)
					{
						load.NumberOfLoadedMessages++;
						load.CompletedPercent = (int)(stream.Position * 100 / Math.Max(stream.Length, 1));
					}
				}
			}
			catch (Exception e)
			{
				if (load != null)
					throw;
				Log.Debug("An appender connection ended", e);
			}
			finally
			{
				model.Detach(attached);
			}
		}

		private void Receive(MessageWrapper message, bool isProductionProfiling, List<Guid> attached)
		{
			EventsObserver.Begin();
			try
			{
				switch (message.Type)
				{
					case MessageType.ShutdownProfParams:
						Notifications.RaiseShutdownAndOutputReport();
						return;
					case MessageType.ActivateInstance:
						var openFileInfo = new OpenFileInfo { FileName = message.ContextFile };
						if (string.IsNullOrEmpty(message.ContextFile) == false)
							openFileInfo.Token = StartLoadFromFile(message.ContextFile);
						Notifications.RaiseBringApplicationToFront(openFileInfo);
						return;
					case MessageType.ApplicationAttached:
						attached.Add(model.Attach(message.ApplicationName, message.InstanceId, isProductionProfiling));
						break;
					default:
						if (model.Process(message) == false)
							return;
						break;
				}
				spool.Write(message);
			}
			finally
			{
				EventsObserver.End();
			}
		}

		private Guid AddLink(IDisposable link)
		{
			var id = Guid.NewGuid();
			lock (links)
				links[id] = link;
			return id;
		}

		private bool RemoveLink(Guid id)
		{
			lock (links)
				return links.Remove(id);
		}

		private static void StartThread(string name, ThreadStart start)
		{
			new Thread(start) { IsBackground = true, Name = name }.Start();
		}

		private class Link : IDisposable
		{
			private readonly Action close;

			public Link(Action close)
			{
				this.close = close;
			}

			public void Dispose()
			{
				close();
			}
		}
	}
}
