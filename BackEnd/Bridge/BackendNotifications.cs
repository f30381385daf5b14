/*
 * What the client polls and listens to: the changes since an etag, a session's usage, the
 * statistics the appenders reported, and the events a shutdown record or another instance raise.
 */
using System;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding;

namespace HibernatingRhinos.Profiler.BackEnd.Bridge
{
	public class BackendNotifications
	{
		private readonly ModelBuilder model;

		internal BackendNotifications(ModelBuilder model)
		{
			this.model = model;
		}

		/// <summary>
		/// Raised, on the thread that read it, when a shutdown record arrives.
		/// </summary>
		public event Action ShutdownAndOutputReport = delegate { };

		public event Action<OpenFileInfo> BringApplicationToFront = delegate { };

		internal void RaiseShutdownAndOutputReport()
		{
			ShutdownAndOutputReport();
		}

		public void RaiseBringApplicationToFront(OpenFileInfo openFileInfo)
		{
			BringApplicationToFront(openFileInfo);
		}

		/// <summary>
		/// What changed at or after the given etag; null when nothing did.
		/// </summary>
		public BackendNotification GetBackendNotificationsSinceLastRequest(long etag)
		{
			return model.GetNotificationsSince(etag);
		}

		public SessionUsageSnapshot GetSessionUsageSnapshot(Guid sessionId)
		{
			return model.GetSessionUsage(sessionId);
		}

		public StatisticsSnapshot[] GetStatisticsSnapshots()
		{
			return model.GetStatistics();
		}
	}
}
