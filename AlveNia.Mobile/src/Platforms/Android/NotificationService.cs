/*
 * Keeps a SignalR connection to the device status hub for one router and relays push notification
 * payloads to the app on Android. EnsureConnected builds and starts the connection when it is
 * missing or not connected, and wires handlers that cache each incoming StatusReport and raise
 * OnDeviceStatusReceived. The same handlers report link changes through
 * OnServiceConnectionChanged. Notification payloads sit in a static field: PushNotificationData
 * stores one and TakeNotificationData hands out a copy once. RegisterUserDevice points the
 * notification hub installation at the current user.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using AlveNia.Core.Model;
using AlveNia.Core.Model.Schedule;
using AlveNia.Core.Model.Accounts.Services;
using WindowsAzure.Messaging.NotificationHubs;

namespace AlveNia.Mobile.Platforms.Android
{
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// Static, so the data pushed by PushNotificationData is visible to any instance until
        /// TakeNotificationData takes it.
        /// </summary>
        static Model.NotificationData NotificationData;

        public HubConnection _hubConnection;

        private readonly ISettings _appSettings;
        /// <summary>
        /// Router id from the latest EnsureConnected call; OnReconnected asks for a report for this
        /// id.
        /// </summary>
        private ulong _routerId;

        private readonly IAuthenticationService _authenticationService;

        public static bool HasNotification
        {
            get
            {
                return NotificationData != null;
            }
        }

        /// <summary>
        /// Each constructor call overwrites this, so it refers to the most recently created
        /// instance.
        /// </summary>
        public static NotificationService Instance { get; private set; }

        public event EventHandler<StatusReport> OnDeviceStatusReceived;
        public StatusReport StatusReport { get; private set; }

        public event EventHandler<bool?> OnServiceConnectionChanged;

        public NotificationService(ISettings appSettings, IAuthenticationService authenticationService)
        {
            _appSettings = appSettings;
            _authenticationService = authenticationService;
            Instance = this;

#pragma warning disable S1186 // Methods should not be empty
            // Empty handlers keep both events non-null even before anyone subscribes.
            OnDeviceStatusReceived = delegate { };
            OnServiceConnectionChanged = delegate { };
#pragma warning restore S1186 // Methods should not be empty

            _hubConnection = null;
        }


        // This should only be called when data is invalided, used cached data when possible
        public async Task<bool> EnsureConnected(ulong routerId)
        {
            _routerId = routerId;

            // The connection is rebuilt only when it is missing or not Connected; with no
            // authenticated user nothing is built and false is returned.
            if (_hubConnection == null || _hubConnection.State != HubConnectionState.Connected)
            {
                if (_authenticationService == null || !_authenticationService.IsAuthenticated)
                {
                    return false;
                }

                // The previous connection is disposed before the field is replaced by the new one.
                if (_hubConnection != null)
                {
                    await _hubConnection.DisposeAsync();
                }

                _hubConnection = new HubConnectionBuilder()
                    .WithUrl(_appSettings.DeviceStatusApiUri, options =>
                    {
                        // Asked on every (re)connect, so an automatic reconnect sends a renewed token.
                        options.AccessTokenProvider = () => _authenticationService.GetTokenAsync();
                        // The header is fixed when the connection is built; a later call with
                        // another routerId while still connected only updates _routerId, not this
                        // header.
                        options.Headers.Add("App-RouterId", routerId.ToString());
                    })
                    .WithAutomaticReconnect()
                    .Build();

                // Server calls to UpdateStatus land in DeviceStatusReceived; of the lifecycle
                // events, only Reconnected reports true to OnServiceConnectionChanged.
                _hubConnection.On<StatusReport>("UpdateStatus", DeviceStatusReceived);
                _hubConnection.Closed += OnDisconnected;
                _hubConnection.Reconnecting += OnReconnecting;
                _hubConnection.Reconnected += OnReconnected;
            }

            // A hub still in Connecting skips StartAsync and takes the else branch, which returns
            // true even though RequestStatusReport then exits early.
            if (_hubConnection.State != HubConnectionState.Connected
                && _hubConnection.State != HubConnectionState.Connecting)
            {
                // A failed start is only logged; the final state check then returns false.
                try
                {
                    System.Console.WriteLine("NotificationService: starting...");
                    await _hubConnection.StartAsync();
                    System.Console.WriteLine($"NotificationService: {_hubConnection.State}");
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex);
                }
            }
            else
            {
                System.Console.WriteLine("NotificationService: request status report");
                await RequestStatusReport(_routerId);

                return true;
            }

            // After a fresh start no status request is sent here; the result just reflects whether
            // StartAsync reached Connected.
            return _hubConnection.State == HubConnectionState.Connected;
        }

        public async Task Disconnect()
        {
            // The field is not cleared, so a later EnsureConnected goes through the rebuild branch
            // whenever its state is not Connected.
            if (_hubConnection != null)
            {
                await _hubConnection.DisposeAsync();
            }
        }

        /// <summary>
        /// Reconnected, Reconnecting and Closed only log and flip the connection flag; only a
        /// reconnect also requests a new report.
        /// </summary>
        private async Task OnReconnected(string arg)
        {
            System.Console.WriteLine("NotificationService: _hubConnection_Reconnected");
            OnServiceConnectionChanged?.Invoke(this, true);
            await RequestStatusReport(_routerId);
        }

        private async Task OnReconnecting(Exception arg)
        {
            System.Console.WriteLine("NotificationService: _hubConnection_Reconnecting");
            OnServiceConnectionChanged?.Invoke(this, false);
        }

        private async Task OnDisconnected(Exception arg)
        {
            System.Console.WriteLine("NotificationService: _hubConnection_Closed");
            OnServiceConnectionChanged?.Invoke(this, false);
        }

        public Task DeviceStatusReceived(StatusReport statusReport)
        {
            System.Console.WriteLine("NotificationService: status update received");

            // Cached so RequestStatusReport can replay the latest report to subscribers
            // immediately.
            StatusReport = statusReport;
            OnDeviceStatusReceived?.Invoke(this, statusReport);

            return Task.CompletedTask;
        }

        public async Task RequestStatusReport(ulong routerId)
        {
            System.Console.WriteLine("NotificationService.RequestStatusReport: sending status request");

            if (_hubConnection == null || _hubConnection?.State != HubConnectionState.Connected)
            {
                System.Console.WriteLine($"NotificationService.RequestStatusReport: NotificationService is {_hubConnection?.State}");
                return;
            } 

            // Subscribers get the cached report first, then the hub is asked for a new one for the
            // given router.
            if (StatusReport != null)
            {
                OnDeviceStatusReceived?.Invoke(this, StatusReport);
            }

            await _hubConnection.InvokeAsync("SendStatusReport", routerId.ToString());
        }

        /// <summary>
        /// The notification hub installation is changed only when the user id differs, so repeated
        /// calls for the same user send no update.
        /// </summary>
        public void RegisterUserDevice(string userId)
        {
            // Notifications
            if (NotificationHub.UserId != userId)
            {
                // Old tags are cleared first so the installation carries only the username tag of
                // the current user.
                NotificationHub.ClearTags();
                NotificationHub.SetUserId(userId);
                NotificationHub.AddTags(new string[] { $"username:{userId}" });
                NotificationHub.BeginInstallationUpdate();
            }
            System.Console.WriteLine("NotificationService: User {0} registered for notifications", userId);
        }

        public static void PushNotificationData(Dictionary<string, string> data)
        {
            // Null clears any pending payload, making HasNotification false.
            if (data == null)
            {
                NotificationData = null;
            }
            else
            {
                // Each key missing from the payload leaves its property null; for example a
                // payload with only Type and View yields an object with the other five properties
                // null.
                NotificationData = new Model.NotificationData
                {
                    Type = data.ContainsKey("Type") ? data["Type"] : null,
                    Scope = data.ContainsKey("Scope") ? data["Scope"] : null,
                    AccountId = data.ContainsKey("AccountId") ? data["AccountId"] : null,
                    ProjectId = data.ContainsKey("ProjectId") ? data["ProjectId"] : null,
                    DeviceId = data.ContainsKey("DeviceId") ? data["DeviceId"] : null,
                    View = data.ContainsKey("View") ? data["View"] : null,
                    Item = data.ContainsKey("Item") ? data["Item"] : null,
                };
            }
        }

        /// <summary>
        /// Hands out pending notification data once: returns null when none is pending, otherwise a
        /// new copy, and clears the static field.
        /// </summary>
        public Model.NotificationData TakeNotificationData()
        {
            if(NotificationData == null)
            {
                return null;
            }

            // A field-by-field copy is returned so the caller does not hold the static instance.
            var notificationData = new Model.NotificationData();
            notificationData.Type = NotificationData.Type;
            notificationData.Scope = NotificationData.Scope;
            notificationData.AccountId = NotificationData.AccountId;
            notificationData.ProjectId = NotificationData.ProjectId;
            notificationData.DeviceId = NotificationData.DeviceId;
            notificationData.View = NotificationData.View;
            notificationData.Item = NotificationData.Item;

            // Cleared after copying, so a second call returns null until PushNotificationData runs
            // again.
            NotificationData = null;

            return notificationData;
        }
    }
}
