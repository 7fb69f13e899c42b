/*
 * Keeps one SignalR hub connection for live device status, plus a static slot for
 * push-notification data. EnsureConnected builds a hub only when none is connected and the user is
 * authenticated. It routes the UpdateStatus message to DeviceStatusReceived and the hub's
 * lifecycle events to OnServiceConnectionChanged, then either starts the hub or, if it is already
 * connected, asks for a fresh report. DeviceStatusReceived caches the latest report, and
 * RequestStatusReport replays it to listeners before asking the server again. PushNotificationData
 * stores tapped-notification extras statically, and TakeNotificationData hands them out once.
 */
using Microsoft.AspNetCore.SignalR.Client;
using AlveNia.Core.Model;
using AlveNia.Core.Model.Schedule;
using AlveNia.Core.Model.Accounts.Services;
using AlveNia.Mobile.Model;

namespace AlveNia.Mobile;

public class NotificationService : INotificationService
{
    /// <summary>
    /// Static, so data pushed before any instance exists is still seen by whichever instance takes
    /// it.
    /// </summary>
    private static NotificationData? NotificationData;

    public event EventHandler<StatusReport>? OnDeviceStatusReceived;
    public event EventHandler<bool?>? OnServiceConnectionChanged;

    public HubConnection? _hubConnection;
    private readonly ISettings _appSettings;
    /// <summary>
    /// Holds the router last passed to EnsureConnected; reconnects and status requests use it.
    /// </summary>
    private ulong _routerId;
    private readonly IAuthenticationService _authenticationService;

    public StatusReport? StatusReport { get; private set; }

    public static bool HasNotification => NotificationData != null;

    public NotificationService(ISettings appSettings, IAuthenticationService authenticationService)
    {
        _appSettings = appSettings;
        _authenticationService = authenticationService;
        // Instance points at the most recently constructed service.
        Instance = this;

        // Empty handlers keep both events non-null, so raising them works without subscribers.
        OnDeviceStatusReceived = delegate { };
        OnServiceConnectionChanged = delegate { };
        _hubConnection = null;
    }

    public async Task<bool> EnsureConnected(ulong routerId)
    {
        _routerId = routerId;
        // A hub that is Connecting or Reconnecting also counts as not connected here, so it is
        // disposed and rebuilt.
        if (_hubConnection == null || _hubConnection.State != HubConnectionState.Connected)
        {
            // Without authentication nothing is built and false is returned, even if an older hub
            // object exists.
            if (_authenticationService == null || !_authenticationService.IsAuthenticated)
            {
                //defer connection until authentication service is properly configured.
                return false;
            }
            if (_hubConnection != null)
            {
                await _hubConnection.DisposeAsync();
            }

            _hubConnection = new HubConnectionBuilder()
                .WithUrl(_appSettings.DeviceStatusApiUri, (options) =>
                {
                    // The token is fetched on every connect and reconnect, so automatic reconnects
                    // send a current token.
                    options.AccessTokenProvider = () => _authenticationService.GetTokenAsync();
                    // The header is fixed at build time. A later call for another router while the
                    // hub is connected keeps the old header and passes the new id only in the
                    // status request.
                    options.Headers.Add("App-RouterId", routerId.ToString());
                })
                .WithAutomaticReconnect()
                .Build();

            _hubConnection.On<StatusReport>("UpdateStatus", (statusReport) => DeviceStatusReceived(statusReport));
            _hubConnection.Closed += OnDisconnected;
            _hubConnection.Reconnecting += OnReconnecting;
            _hubConnection.Reconnected += OnReconnected;
        }
        // A freshly built hub is Disconnected and gets started here; an already connected hub
        // takes the else branch.
        if (_hubConnection.State is not (HubConnectionState.Connected or HubConnectionState.Connecting))
        {
            try
            {
                Console.WriteLine("NotificationService: starting...");
                // Listeners get null (connecting) before the start attempt.
                OnServiceConnectionChanged?.Invoke(this, null);

                await _hubConnection.StartAsync();
                Console.WriteLine($"NotificationService: {_hubConnection.State}");
            }
            catch (Exception e)
            {
                // Start failures are only logged; the final return then reports false.
                Console.WriteLine(e);
            }
        }
        else
        {
            Console.WriteLine("NotificationService: request status report");
            // Returns true without waiting for the report, which arrives later through
            // UpdateStatus.
            await RequestStatusReport(_routerId);
            return true;
        }

        // True after a successful start; this path does not request a status report.
        return _hubConnection.State == HubConnectionState.Connected;
    }

    public async Task Disconnect()
    {
        // The disposed hub stays in _hubConnection; EnsureConnected then sees it as not Connected
        // and builds a new one.
        if (_hubConnection != null)
        {
            await _hubConnection.DisposeAsync();
        }
    }

    /// <summary>
    /// Lifecycle mapping: Reconnected raises true, Reconnecting raises null and Closed raises
    /// false.
    /// </summary>
    private async Task OnReconnected(string? arg)
    {
        Console.WriteLine("NotificationService: _hubConnection_Reconnected");

        OnServiceConnectionChanged?.Invoke(this, true);
        // A fresh report is requested because updates sent while the link was down were not
        // received.
        await RequestStatusReport(_routerId);
    }

    private async Task OnReconnecting(Exception? arg)
    {
        Console.WriteLine("NotificationService: _hubConnection_Reconnecting");

        OnServiceConnectionChanged?.Invoke(this, null);
    }

    private async Task OnDisconnected(Exception? arg)
    {
        Console.WriteLine("NotificationService: _hubConnection_Closed");

        OnServiceConnectionChanged?.Invoke(this, false);
    }

    public Task DeviceStatusReceived(StatusReport statusReport)
    {
        Console.WriteLine("NotificationService: status update received");

        // The report is cached before listeners run, so a handler that reads StatusReport sees the
        // new one.
        StatusReport = statusReport;
        OnDeviceStatusReceived?.Invoke(this, statusReport);
        return Task.CompletedTask;
    }

    public async Task RequestStatusReport(ulong routerId)
    {
        Console.WriteLine("NotificationService.RequestStatusReport: sending status request");
        // Without a connected hub the call only logs and returns: no cached report is replayed and
        // no request is sent.
        if(_hubConnection == null || (_hubConnection != null && _hubConnection.State != HubConnectionState.Connected))
        {
            Console.WriteLine($"NotificationService.RequestStatusReport: NotificationService is {_hubConnection?.State}");
            return;
        }
        
        // Replaying the cached report lets listeners show data before the server answers.
        if (StatusReport != null) OnDeviceStatusReceived?.Invoke(this, StatusReport);
        await _hubConnection.InvokeAsync("SendStatusReport", routerId.ToString());
    }

    public void RegisterUserDevice(string userId)
    {
    }

    /// <summary>
    /// Null clears any pending data, and a missing key leaves its field null. A later push replaces
    /// data that has not been taken yet.
    /// </summary>
    public static void PushNotificationData(Dictionary<string, string>? data)
    {
        if (data == null)
        {
            NotificationData = null;
            return;
        }

        NotificationData = new NotificationData
        {
            Type = data.ContainsKey(nameof(NotificationData.Type)) ? data[nameof(NotificationData.Type)] : null,
            Scope = data.ContainsKey(nameof(NotificationData.Scope)) ? data[nameof(NotificationData.Scope)] : null,
            AccountId = data.ContainsKey(nameof(NotificationData.AccountId)) ? data[nameof(NotificationData.AccountId)] : null,
            ProjectId = data.ContainsKey(nameof(NotificationData.ProjectId)) ? data[nameof(NotificationData.ProjectId)] : null,
            DeviceId = data.ContainsKey(nameof(NotificationData.DeviceId)) ? data[nameof(NotificationData.DeviceId)] : null,
            View = data.ContainsKey(nameof(NotificationData.View)) ? data[nameof(NotificationData.View)] : null,
            Item = data.ContainsKey(nameof(NotificationData.Item)) ? data[nameof(NotificationData.Item)] : null
        };
    }

    public NotificationData? TakeNotificationData()
    {
        if (NotificationData == null)
        {
            return null;
        }

        // A copy is returned and the slot is cleared, so a second call returns null until the next
        // push.
        var data = new NotificationData();
        data.Type = NotificationData.Type;
        data.Scope = NotificationData.Scope;
        data.AccountId = NotificationData.AccountId;
        data.ProjectId = NotificationData.ProjectId;
        data.DeviceId = NotificationData.DeviceId;
        data.View = NotificationData.View;
        data.Item = NotificationData.Item;

        NotificationData = null;

        return data;
    }

    public static NotificationService? Instance { get; private set; }
}
