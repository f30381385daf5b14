/*
 * The list of saved connections of one kind, for binding. The subclass loads them from the user
 * settings and saves them back; this class keeps the list, removes entries, saves after a change
 * and raises the connections' alerts to whoever shows them.
 */
using System;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.Client.Settings;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Connections
{
	public abstract class ConnectionRepositoryBase<T> : PropertyChangedBase
	{
		protected readonly BackendBridge backendBridge;
		protected readonly ITrackingService trackingService;
		protected BindableCollection<T> connections;
		protected UserPreferences settings;

		protected ConnectionRepositoryBase(BackendBridge backendBridge, ITrackingService trackingService, IEventAggregator events)
		{
			this.backendBridge = backendBridge;
			this.trackingService = trackingService;
			LoadConnections();
		}

		public event EventHandler<AlertEventArgs> ConnectionAlert;

		public BindableCollection<T> Connections
		{
			get { return connections; }
		}

		public bool ConnectionsExist
		{
			get { return connections.Count > 0; }
		}

		public bool ConnectionsDoNotExist
		{
			get { return !ConnectionsExist; }
		}

		public void RaiseConnectionAlert(Alert alert)
		{
			var handler = ConnectionAlert;
			if (handler != null)
				handler(this, new AlertEventArgs { Alert = alert });
		}

		public void NotifyConnectionChanged(T connection)
		{
			PersistConnections();
		}

		public void RemoveConnection(T connection)
		{
			connections.Remove(connection);
			PersistConnections();
		}

		protected abstract void PersistConnections();

		protected abstract void LoadConnections();
	}
}
