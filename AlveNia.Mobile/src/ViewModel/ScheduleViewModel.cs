/*
 * Backs the schedule page for one project. The two shell query parameters pick the project out of
 * the shared state, and OnAppearingAsync builds one status row per scheduled device, holding that
 * device's timeslots for today. Status reports from the notification service clear each device's
 * battery, state and signal values, refill them, and push them into the matching rows. The
 * commands only navigate to other shell pages, passing the project and account ids along.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using AlveNia.Core.Model.Accounts.Services;
using AlveNia.Core.Model.Persistance;
using AlveNia.Core.Model.Schedule;
using AlveNia.Core.Model.Schedule.Services;
using AlveNia.Infra.Contracts.UI;


namespace AlveNia.Mobile.ViewModel;

[QueryProperty(nameof(ProjectId), nameof(ProjectId))]
[QueryProperty(nameof(AccountId), nameof(AccountId))]
public partial class ScheduleViewModel : ObservableObject
{
	readonly INavigationService _navigationService;
	readonly IProjectService _projectService;
	readonly INotificationService _notificationService;
	readonly IStateService _stateService;
	readonly IAuthenticationService _authenticationService;

    [ObservableProperty]
    private ObservableCollection<DeviceSchedule> deviceItems;

    [ObservableProperty]
    private ObservableCollection<DeviceStatusViewModel> _deviceStatusViewModel;

    [ObservableProperty]
	public string accountId;

    [ObservableProperty]
    public string signalRMessage;

    [ObservableProperty]
	public string projectId;

    [ObservableProperty]
	public Project project;

    [ObservableProperty]
	public bool isDeviceConnected;

	[ObservableProperty]
	public int signal;

	[ObservableProperty]
	public bool state;

	[ObservableProperty]
	public int batteryLevel;


	public ScheduleViewModel(
				INavigationService navigationService,
				IProjectService    projectService,
                INotificationService notificationService,
				IStateService                  stateService,
				IAuthenticationService authenticationService)
	{
		_navigationService = navigationService;
		_projectService =	projectService;
		_notificationService = notificationService;
		_stateService = stateService;
		_authenticationService = authenticationService;

        // The handler is attached at construction, so a report can arrive before OnAppearingAsync
        // has set Project. In that case the handler updates only the connection flag and returns.
        _notificationService.OnDeviceStatusReceived += OnDeviceStatusReceived;
    }



	internal virtual async Task OnAppearingAsync()
	{

		// Ids are compared in string form because ProjectId arrives as a query string.
		Project = _stateService.Projects.FirstOrDefault(project => project.Id.ToString() == ProjectId);
		DeviceStatusViewModel = new ObservableCollection<DeviceStatusViewModel>();

		foreach (var device in Project.ProjectSchedule.Devices)
		{
			// Each device's status is reset to zero battery and zero state before rows are built,
			// so values from an earlier report are not shown.
			device.DeviceStatus = new DeviceStatus {
					BatteryLevel = 0,
					State = 0,
			};
            // Only devices with a schedule get a row.
            if (device.Schedule is not null) {
				DateTime today = DateTimeOffset.Now.Date;
                // The timeline is built from the device schedule plus the project's timeline and
                // origin time. It is then computed and read back for the same local date.
                ScheduleTimeline scheduleTimeline = new ScheduleTimeline(device.Schedule, Project.ProjectSchedule.TimeLine, Project.ProjectSchedule.OriginTime);
				scheduleTimeline.Compute(today);

				// The row shares the device's DeviceStatus object, which the status handler later
				// mutates in place.
				var listedDevice = new DeviceSchedule { 
                     DeviceId = device.DeviceId,
					 DeviceStatus = device.DeviceStatus,
					 DeviceName = device.DeviceName,
					 
				};
                var timeslots = new ObservableCollection<Timeslot>();

				foreach (var timeslot in scheduleTimeline.GetRange(today))
				{
                    timeslots.Add(timeslot);

				}
				listedDevice.Schedule = timeslots;

					DeviceStatusViewModel.Add(new DeviceStatusViewModel(listedDevice));
               
            }
         
        }

		// The modem reference is cast to ulong, and the connection is awaited on a thread-pool
		// thread.
		if (Project.Modem?.ModemReference != null) {
            // Let the UI update first, wait until we have updated the UI
            await Task.Run(async () => await _notificationService.EnsureConnected((ulong)Project.Modem!.ModemReference!.Value));
        }
    }



    /// <summary>
    /// Updates or Deletes a Device from a project
    /// </summary>
    /// <returns></returns>
    [RelayCommand]
	async Task DeleteUpdateDevice(long deviceId)
	{
		// DeviceScheduleView receives the project id, the chosen device id and the account id.
		var navigationParameter = new Dictionary<string, object>
		{
			{ nameof(ProjectId),Project.Id },
			{ "DeviceId", deviceId },
			{ nameof(AccountId), AccountId }
		};

		// Navigate to device schedule view
		await Shell.Current.GoToAsync(nameof(Views.DeviceScheduleView), navigationParameter);
	}

	/// <summary>
	/// Add new device to the project
	/// </summary>
	/// <returns></returns>
	[RelayCommand]
	async Task AddNewDevice()
	{
		// The page name is passed under the key PerviousView, spelled as the receiving page
		// expects it.
		var navigationParameter = new Dictionary<string, object>
		{
			{ nameof(ProjectId),Project.Id },
			{ nameof(AccountId), AccountId },
			{ "PerviousView", nameof(Views.SchedulePage) }
		};

		await Shell.Current.GoToAsync(nameof(Views.ScanDevice), navigationParameter);
	}

	[RelayCommand]
	async Task GoBack()
	{
		var navigationParameter = new Dictionary<string, object>
		{
			{ nameof(AccountId), AccountId }
		};

		// Only the account id is carried back to the home page.
		await Shell.Current.GoToAsync(nameof(Views.HomePage), navigationParameter);
	}

	private void OnDeviceStatusReceived(object? sender, StatusReport statusReport) {
			if (statusReport.DevicesStatus == null)
                return;

			// Assert a minimum value
			double statusAge = (DateTime.UtcNow - statusReport.ReportDate).TotalSeconds;
			// A report date ahead of the local clock counts as age zero, not as a negative age.
			if (statusAge < 0) statusAge = 0;

			// A connected report 90 seconds old gives true; one 130 seconds old gives false.
			IsDeviceConnected = statusReport.Connected && statusAge < 120;
            if (Project?.ProjectSchedule?.Devices == null)
                return;

            foreach (var device in Project.ProjectSchedule.Devices)
            {
                if (device.DeviceStatus == null)
                    device.DeviceStatus = new DeviceStatus();

                // All three values are cleared first. Devices missing from the report, or every
                // device when the report is disconnected or empty, end up with null values.
                device.DeviceStatus.BatteryLevel = null;
                device.DeviceStatus.State = null;
                device.DeviceStatus.SignalQuality = null;

                if (statusReport.Connected && statusReport.DevicesStatus.Length > 0)
                {
                    var newDeviceStatus = statusReport.DevicesStatus.FirstOrDefault(ds => ds.DeviceId == device.DeviceId);
                    if (newDeviceStatus != null)
                    {
                        // The device's own status age adds to the report's age. A report 100
                        // seconds old with a device age of 250 totals 350 and is kept. A device
                        // age of 300 totals 400, so the values stay null.
                        if (statusAge + newDeviceStatus.StatusAge < 360)
                        {
                            device.DeviceStatus.BatteryLevel = newDeviceStatus.BatteryLevel;
                            device.DeviceStatus.State = newDeviceStatus.State;
                            device.DeviceStatus.SignalQuality = newDeviceStatus.SignalQuality;
                        }
                    }
                    else
                        Console.WriteLine($"Device {device?.DeviceId} status not found!");
                }
            }
            //Update the device status; rows exist only for devices with a schedule, so each row finds its device by id
            for (int i = 0; i < DeviceStatusViewModel.Count; i++)
            {
                // The values, possibly null, are read from the device and handed to its row.
                var deviceStatus = Project.ProjectSchedule.Devices.First(device => device.DeviceId == DeviceStatusViewModel[i].DeviceId).DeviceStatus;
                DeviceStatusViewModel[i].UpdateStatus(deviceStatus.BatteryLevel,
                                                    deviceStatus.State,
                                                    deviceStatus.SignalQuality);

            }
    }
}
