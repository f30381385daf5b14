/*
 * Wraps one saved remote endpoint for binding. It resolves the host, connects through
 * BackendBridge on a background task, and reports each outcome to the repository as an alert. The
 * connection id returned by BackendBridge is the only connected state, and every path that changes
 * it raises IsConnected and IsDisconnected. When the backend reports a drop, the state is cleared
 * on the UI thread and a dialog offers to reconnect with the same endpoint. A password edit goes
 * through ChangePassword, then CommitChangePassword or CancelChangePassword, and a committed
 * change reconnects a live link so that the new password is used.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.Client.CaliburnInfrastructure;
using HibernatingRhinos.Profiler.Client.Controls;
using HibernatingRhinos.Profiler.Client.Extensions;
using HibernatingRhinos.Profiler.Client.Settings;
using Action = System.Action;

namespace HibernatingRhinos.Profiler.Client.Connections
{
    public class RemoteConnection : PropertyChangedBase
    {
        private readonly RemoteConnectionRepository repository;
        private readonly BackendBridge backendBridge;
        private readonly PersistentRemoteConnection details;
        private readonly Tracking.ITrackingService trackingService;
        
        /// <summary>
        /// Holds the password being typed. It is required and must be 8 to 512 characters, so
        /// "secret" (6 characters) stays invalid and cannot be committed.
        /// </summary>
        private ValidatableProperty<string> proposedPasswordProperty;

        //we use guid.empty to indicate that we aren't connected.
        private Guid disconnectId;
        /// <summary>
        /// Set only while a Connect call is in flight, so that CancelConnection can reach it, and
        /// cleared afterwards.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private bool isConnecting;
        private bool isEditingPassword;

        public RemoteConnection(RemoteConnectionRepository repository, BackendBridge backendBridge, HibernatingRhinos.Profiler.Client.Tracking.ITrackingService trackingService, PersistentRemoteConnection details)
        {
            this.repository = repository;
            this.backendBridge = backendBridge;
            this.trackingService = trackingService;

            this.details = details;

            proposedPasswordProperty =
                new ValidatableProperty<string>("Password")
                {
                    Validators =
                    {
                        new System.ComponentModel.DataAnnotations.RequiredAttribute(),
                        new System.ComponentModel.DataAnnotations.StringLengthAttribute(512)
                        {
                            MinimumLength = 8
                        }
                    },
                    InitialValue = ""
                };
        }

        public string Name
        {
            get
            {
                return (!string.IsNullOrEmpty(details.Alias) ? "[" + details.Alias + "] " : string.Empty) + details.Host + ":" + details.Port;
            }
        }

        public bool IsConnecting
        {
            get { return isConnecting; }
            set
            {
                isConnecting = value;
                NotifyOfPropertyChange(() => IsConnecting);
            }
        }

        public bool IsConnected
        {
            get { return disconnectId != Guid.Empty; }
        }

        public bool IsDisconnected
        {
            get { return !IsConnected; }
        }

        public PersistentRemoteConnection Details
        {
            get { return details; }
        }

        public bool IsEditingPassword
        {
            get { return isEditingPassword; }
            set
            {
                isEditingPassword = value;
                NotifyOfPropertyChange(() => IsEditingPassword);
            }
        }

        public ValidatableProperty<string> ProposedPassword
        {
            get { return proposedPasswordProperty; }
        }

        /// <summary>
        /// Returns at once when already connected. A cancellation is rethrown without an alert. Any
        /// other failure raises an error alert and is rethrown, so the caller can undo the new
        /// connection.
        /// </summary>
        public async Task Connect(CancellationTokenSource cancellationTokenSource)
        {
            if (IsConnected)
                return;

            this.cancellationTokenSource = cancellationTokenSource;

            try
            {
                IsConnecting = true;

                // ConnectCoreInternal has already stored the id on the background thread; this
                // assignment stores it again on the awaiting context.
                disconnectId =
                    await ConnectCoreAsync(
                        cancellationTokenSource.Token,
                        HandleConnectionStatus);

                trackingService.Track("Production", "Connect");
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                repository.RaiseConnectionAlert(
                    new Alert
                    {
                        Message = e.Message,
                        AlertType = AlertType.Error,
                        Bumpable = false
                    });

                throw;
            }
            finally
            {
                IsConnecting = false;
                // Cleared so that a later CancelConnection does nothing once this attempt is over.
                this.cancellationTokenSource = null;
            }
        }

        private Task<Guid> ConnectCoreAsync(CancellationToken token, Action<string, bool> handleConnectionStatus)
        {
            return
                Task.Run(
                    async () =>
                    {
                        // The port string is parsed here, so a non-numeric port throws
                        // FormatException, which Connect reports as an error alert.
                        var ipEndPoint =
                            new IPEndPoint(await
                                GetIpAddress(),
                                int.Parse(details.Port));

                        ConnectCoreInternal(ipEndPoint, handleConnectionStatus);
                        return disconnectId;
                    }, token)
                    .WithCancellation(token);
        }


        private void ConnectCoreInternal(IPEndPoint ipEndPoint, Action<string, bool> handleConnectionStatus)
        {
            // Runs when the backend reports a lost link. It clears the id first so the view shows
            // the connection as disconnected. It then offers a reconnect that reuses the already
            // resolved endpoint, with no new address lookup.
            Action onDisconnected = () =>
                                    Execute.OnUIThread(() =>
                                                       {
                                                           DisconnectCore();

                                                           var confirmReconnectionModel = IoC.Get<ReconnectToProductionModel>();
                                                           confirmReconnectionModel.ReconnectAction = () =>
                                                                                                      ConnectCoreInternal(ipEndPoint, handleConnectionStatus);
                                                           
                                                           Controls.Dialog.Show(confirmReconnectionModel);
                                                           
                                                       });
            
            try
            {
                disconnectId =
                    backendBridge.Connect(
                        ipEndPoint,
                        details.Password,
                        handleConnectionStatus,
                        onDisconnected);
            }
            finally
            {
                // Raised in finally so that bindings refresh even when BackendBridge.Connect
                // throws and the id is unchanged.
                NotifyOfPropertyChange(() => IsConnected);
                NotifyOfPropertyChange(() => IsDisconnected);
            }
        }

        private void HandleConnectionStatus(string message, bool isError)
        {
            // An empty message from the backend stands for success and is replaced with a readable
            // one. Errors become non-bumpable alerts; everything else becomes bumpable
            // information.
            if (message == "")
                message = "You have successfully connected to " + Name + ".";
            repository.RaiseConnectionAlert(
                new Alert
                {
                    AlertType = isError ? AlertType.Error : AlertType.Information,
                    Message = message,
                    Bumpable = !isError
                });
        }

        private async Task<IPAddress> GetIpAddress()
        {
            IPAddress ipAddress;

            // A literal address skips DNS. A host name takes the first IPv4 entry, and First
            // throws InvalidOperationException when the lookup returns no IPv4 address.
            if (IPAddress.TryParse(details.Host, out ipAddress))
            {
                return ipAddress;
            }

            var hostEntry = await Dns.GetHostEntryAsync(details.Host);

            return hostEntry.AddressList.First(
                ip => ip.AddressFamily == AddressFamily.InterNetwork);
        }

        public void ChangePassword()
        {
            // Setting InitialValue loads the current password and clears the dirty flag, so no
            // validation errors show until the user edits.
            ProposedPassword.InitialValue = details.Password;
            IsEditingPassword = true;
        }

        public void CancelChangePassword()
        {
            IsEditingPassword = false;
        }

        public void CommitChangePassword()
        {
            // An invalid proposal leaves edit mode on and the stored password unchanged.
            if (!ProposedPassword.IsValid)
                return;

            IsEditingPassword = false;

            details.Password = ProposedPassword.ValidatedValue;

            // A live link was opened with the old password, so it is dropped and opened again.
            if(IsConnected)
            {
                Disconnect();
                Connect();
            }

            repository.NotifyConnectionChanged(this);
        }

        public void CancelConnection()
        {
            // The source is null when no connect is in progress, and the call then does nothing.
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
            }
        }

        public void Connect()
        {
            Connect(new CancellationTokenSource());
        }

        public void Disconnect()
        {
            // Returns early so that no disconnect alert is raised for a link that isn't open.
            if (!IsConnected)
                return;

            DisconnectCore();

            repository.RaiseConnectionAlert(
                new Alert
                {
                    Message = "You have successfully disconnected from " + Name + ".",
                    AlertType = AlertType.Information,
                    Bumpable = true
                }
            );
        }
        
        private void DisconnectCore()
        {
            // Releases the backend link under its id, then resets the id to Guid.Empty so that
            // IsConnected turns false.
            backendBridge.DisposeOf(disconnectId);
            disconnectId = Guid.Empty;
            
            NotifyOfPropertyChange(() => IsConnected);
            NotifyOfPropertyChange(() => IsDisconnected);
        }
    }
}
