/*
 * Backs the project's device list page. It wraps each device of the current project in a
 * DeviceItemViewModel, rebuilds that list whenever the project's Devices collection changes, and
 * applies status reports from the notification service to the project and device states. Reports
 * are marshalled to the dispatcher before ApplyStatus runs, and a dispatcher timer re-places every
 * device's timeslots every 15 seconds. Dispose stops the timer and removes both event
 * subscriptions, which otherwise keep this page referenced by the project and the service.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlveNia.Core.Model.Schedule;
using AlveNia.Mobile.Resources.Languages;

namespace AlveNia.Mobile.ViewModel;

/// <summary>
/// The open project's devices with their live status from the notification hub.
/// </summary>
public partial class ProjectDevicesViewModel : PageViewModel
{
    private readonly INotificationService _notificationService;
    private readonly IDispatcher? _dispatcher;
    private readonly IDispatcherTimer? _clock;

    [ObservableProperty] private bool _loadingDevices;

    public static string ViewName { get; set; } = null!;

    public ProjectDevicesViewModel(ApplicationService appViewModel) : base(appViewModel)
    {
        _notificationService = appViewModel.NotificationService;
        // CurrentProject is taken as set when this page is built, and the page keeps that project
        // for its whole lifetime.
        Project = appViewModel.CurrentProject!;
        DevicesList = new(Project.Devices.Select(device => new DeviceItemViewModel(appViewModel, device)));
        Project.Devices.CollectionChanged += OnDevicesChanged;
        _notificationService.OnDeviceStatusReceived += OnDeviceStatusReceived;

        // Status reports come from the hub's thread; the UI is changed on the dispatcher's.
        _dispatcher = Application.Current?.Dispatcher ?? Dispatcher.GetForCurrentThread();
        // Without a dispatcher no timer is created, so schedules are then refreshed only by
        // connecting and by status reports.
        _clock = _dispatcher?.CreateTimer();
        if (_clock != null)
        {
            // Keeps the next and running timeslots current.
            _clock.Interval = TimeSpan.FromSeconds(15);
            _clock.Tick += (_, _) => RefreshSchedules();
            _clock.Start();
        }
    }

    public ProjectViewModel Project { get; }
    public ObservableCollection<DeviceItemViewModel> DevicesList { get; }

    public override void Dispose()
    {
        _clock?.Stop();
        Project.Devices.CollectionChanged -= OnDevicesChanged;
        _notificationService.OnDeviceStatusReceived -= OnDeviceStatusReceived;
    }

    /// <summary>
    /// Also run by the pull-to-refresh, whose IsRefreshing is LoadingDevices: setting it true here
    /// would run the command again.
    /// </summary>
    [RelayCommand]
    private async Task ConnectNotificationService()
    {
        try
        {
            RefreshSchedules();
            // A report is requested only when the project has a modem and EnsureConnected returns
            // true. Any exception is written to the console and dropped.
            if (Project.ModemId is { } modemId && await _notificationService.EnsureConnected(modemId))
            {
                await _notificationService.RequestStatusReport(modemId);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
        finally
        {
            // Resetting in finally stops the pull-to-refresh indicator whether the connection
            // worked, was skipped or failed.
            LoadingDevices = false;
        }
    }

    [RelayCommand]
    private async Task GoBack()
    {
        await AppViewModel.OpenViewAsync(HomePageViewModel.ViewName);
    }

    [RelayCommand]
    private async Task History()
    {
        // The history covers every device of the project.
        await OpenHistoryAsync(AppViewModel, ViewName, Project, Project.Devices.Select(device => device.Id).ToList());
    }

    /// <summary>
    /// Opens the history of these devices of the project; going back returns to the page named.
    /// </summary>
    internal static async Task OpenHistoryAsync(ApplicationService appViewModel, string fromView, ProjectViewModel project, List<ulong> deviceIds)
    {
        appViewModel.PreviousView = fromView;
        appViewModel.CurrentView = HistoryViewModel.ViewName;
        // The device ids go as a List object rather than a string, so they are not escaped.
        await appViewModel.ShellService.GoToAsync(HistoryViewModel.ViewName, new Dictionary<string, object>
        {
            // Shell URL-decodes the strings it hands to [QueryProperty]: a '+' would become a space.
            { "AccountId", Uri.EscapeDataString(project.AccountId) },
            { "ProjectId", project.Id.ToString() },
            { "DeviceIDs", deviceIds }
        });
    }

    [RelayCommand]
    private async Task Save()
    {
        await SaveProjectAsync(AppViewModel, Project);
    }

    [RelayCommand]
    private async Task AddNewDevice()
    {
        AppViewModel.CurrentView = ViewName;
        await AppViewModel.OpenViewAsync(ScanDeviceViewModel.ViewName);
    }

    [RelayCommand]
    private async Task NavigateToDetails(DeviceItemViewModel item)
    {
        await AppViewModel.OpenDeviceScheduleAsync(item.Device);
    }

    /// <summary>
    /// Saves the project behind the waiting overlay; a failure shows the alert of its error code.
    /// </summary>
    internal static async Task SaveProjectAsync(ApplicationService appViewModel, ProjectViewModel project)
    {
        var shellService = appViewModel.ShellService;
        // The overlay is closed in finally, so it goes away even if Save throws.
        var overlay = shellService.ShowWaitingOverlay();
        ValidationResult? result;
        try
        {
            result = await project.Save();
        }
        finally
        {
            overlay.Close();
        }
        // ValidationResult.Success is null, so any result here is a failure. Its ErrorMessage is a
        // code from ProjectViewModel.Save or an exception message, and anything unknown gets the
        // generic alert.
        if (result != ValidationResult.Success)
        {
            var message = result?.ErrorMessage switch
            {
                "Unauthorized_Account" => AppResources.Alert_Account_Unauthorized,
                "User_Unidentified" => AppResources.Alert_User_Unidentified,
                "Not_Found" => AppResources.Alert_Project_Not_Found,
                "project_invalid" => AppResources.Alert_Invalid_Project,
                "device_invalid" => AppResources.Alert_Invalid_Device,
                "Modem_NotFound" => AppResources.Alert_Modem_Notfound,
                "Modem_Already_Assigned" => AppResources.Alert_Modem_Assigned,
                "Wrong_Modem_Or_Device_Status" => AppResources.Alert_Wrong_Modem_Or_Device_Status,
                _ => AppResources.Alert_External_Error
            };
            await shellService.DisplayAlert(AppResources.Alert_Title_Error, message, AppResources.Alert_Button_OK);
        }
    }

    private void RefreshSchedules()
    {
        foreach (var device in Project.Devices)
        {
            device.ReloadSchedule();
        }
    }

    private void OnDevicesChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // The whole list is rebuilt from Devices on every change, whatever the action, with new
        // wrappers replacing the old ones.
        DevicesList.Clear();
        foreach (var device in Project.Devices)
        {
            DevicesList.Add(new DeviceItemViewModel(AppViewModel, device));
        }
    }

    private void OnDeviceStatusReceived(object? sender, StatusReport report)
    {
        // Dispatches only when called off the UI thread; with no dispatcher, the report is applied
        // on the calling thread.
        if (_dispatcher is { IsDispatchRequired: true })
        {
            _dispatcher.Dispatch(() => ApplyStatus(report));
        }
        else
        {
            ApplyStatus(report);
        }
    }

    /// <summary>
    /// A report with entries but none for this project's modem belongs to another project.
    /// </summary>
    private void ApplyStatus(StatusReport report)
    {
        // A null list counts as empty. A report is dropped when the project has no modem, or when
        // it has entries but none for the modem: a report listing devices 5 and 9 for a project
        // whose modem is 3 is ignored.
        var statuses = report.DevicesStatus ?? [];
        var modemStatus = statuses.FirstOrDefault(status => status.DeviceId == Project.ModemId);
        if (Project.ModemId is null || (statuses.Length > 0 && modemStatus is null))
        {
            return;
        }
        // The modem state is updated first, then each device gets the entry with its own id, or
        // null when the report has none for it.
        Project.State.Update(report.Connected, modemStatus!);
        foreach (var device in Project.Devices)
        {
            device.State.Update(report.Connected, statuses.FirstOrDefault(status => status.DeviceId == device.Id));
        }
        // Flow states depend on the upstream devices' new positions.
        foreach (var device in Project.Devices)
        {
            // Refresh runs in a second pass so that every device's state is already updated,
            // wherever its upstream device sits in the list.
            device.State.Refresh();
        }
        // Timeslots are re-placed after the states, so the page shows current next slots.
        RefreshSchedules();
    }
}
