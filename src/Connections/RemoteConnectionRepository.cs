/*
 * Keeps the ordered list of remote connections and copies it into the saved user settings after
 * each change. A new connection is added and saved before it connects, and it is removed again if
 * that first connect fails.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.Client.Settings;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Connections
{
    public class RemoteConnectionRepository : ConnectionRepositoryBase<RemoteConnection>
    {
        public RemoteConnectionRepository(BackendBridge backendBridge, ITrackingService trackingService, Caliburn.Micro.IEventAggregator events)
            : base(backendBridge, trackingService, events)
        {
        }
        
        /// <summary>
        /// Returns false instead of throwing. Any failure, including cancellation, passes the new
        /// entry to RemoveConnection, so an endpoint that could not be reached is not kept.
        /// </summary>
        public async Task<bool> TryMakeNewConnectionAsync(string host, string port, string password, string alias, CancellationTokenSource cts)
        {
            var connection = AddConnection(host, port, password, alias);
            try
            {
                await connection.Connect(cts);
                return true;
            }
            catch (Exception)
            {
                RemoveConnection(connection);
                return false;
            }
        }

        public RemoteConnection AddConnection(string host, string port, string password, string alias)
        {
            var connection =
                new RemoteConnection(this, backendBridge, trackingService,
                                    new PersistentRemoteConnection
                                    {
                                        Host = host,
                                        Port = port,
                                        Password = password,
                                        Alias = alias,
                                    });

            // Index 0 puts the newest connection first, both in the list and in the saved
            // settings.
            connections.Insert(0, connection);
            PersistConnections();

            return connection;
        }

        protected override void PersistConnections()
        {
            // The saved list is rebuilt from scratch in collection order, so removals and
            // reordering are carried into the save.
            settings.RemoteConnections.Clear();

            connections.Apply(x => settings.RemoteConnections.Add(x.Details));

            UserPreferencesHolder.Save();
        }

        protected override void LoadConnections()
        {
            connections = new Caliburn.Micro.BindableCollection<RemoteConnection>();
            settings = UserPreferencesHolder.UserSettings;

            settings.RemoteConnections
                    .Apply(x => connections
                        .Add(new RemoteConnection(this, backendBridge, trackingService, x)));

            // Any add or remove refreshes ConnectionsExist and ConnectionsDoNotExist for bindings.
            connections.CollectionChanged += (a, c) =>
            {
                NotifyOfPropertyChange(() => ConnectionsExist);
                NotifyOfPropertyChange(() => ConnectionsDoNotExist);
            };
        }
    }
}
