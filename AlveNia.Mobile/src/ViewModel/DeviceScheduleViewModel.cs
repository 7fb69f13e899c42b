/*
 * Edits the timeslot schedule of the current project's current device; both are read once from the
 * application service when this view model is built. A dispatcher timer reloads the schedule every
 * 15 seconds until Dispose stops it. Add and DeleteItem change Device.Schedule and report each
 * change through OnTimeSlotChanged. Save and History delegate to ProjectDevicesViewModel, and
 * GoBack asks for confirmation when the device has changes.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Input;
using AlveNia.Core.Model.Schedule;
using AlveNia.Mobile.Components;
using AlveNia.Mobile.Model;
using AlveNia.Mobile.Resources.Languages;

namespace AlveNia.Mobile.ViewModel;

/// <summary>
/// The schedule page of the open project's current device.
/// </summary>
public partial class DeviceScheduleViewModel : PageViewModel
{
    private readonly IShellService _shellService;
    private readonly IDispatcherTimer? _clock;

    public static string ViewName { get; set; } = null!;

    public DeviceScheduleViewModel(ApplicationService appViewModel) : base(appViewModel)
    {
        _shellService = appViewModel.ShellService;
        // CurrentProject must be set before this page is built; the null-forgiving operator skips
        // the check.
        Project = appViewModel.CurrentProject!;
        Device = Project.CurrentDevice;
        Device.ReloadSchedule();

        // Keeps the running timeslot's progress current.
        _clock = (Application.Current?.Dispatcher ?? Dispatcher.GetForCurrentThread())?.CreateTimer();
        // With no dispatcher there is no timer, and the schedule is loaded only once, above.
        if (_clock != null)
        {
            _clock.Interval = TimeSpan.FromSeconds(15);
            _clock.Tick += (_, _) => Device.ReloadSchedule();
            _clock.Start();
        }
    }

    public ProjectViewModel Project { get; }
    public DeviceViewModel Device { get; }

    public override void Dispose()
    {
        // Without this call the timer keeps reloading the schedule.
        _clock?.Stop();
    }

    /// <summary>
    /// The popup refuses a zero duration and an overlap; a new timeslot runs every day.
    /// </summary>
    [RelayCommand]
    private async Task Add()
    {
        // The current timeslots, converted with ToTimeslot, are passed so the popup can check a
        // new one against them.
        var popup = new AddUpdateDevicePopup(null, new ObservableCollection<Timeslot>(Device.Schedule.Select(timeslot => timeslot.ToTimeslot())));
        // Only a PopupData result whose Action is "Add" creates a timeslot; any other result does
        // nothing.
        if (await Shell.Current.ShowPopupAsync(popup) is PopupData { Action: "Add" } data)
        {
            // The fertilizer flag is taken from the device, not from the popup.
            var timeslot = new TimeslotViewModel(Device, new Timeslot
            {
                StartTime = data.StartTime,
                Duration = data.Duration,
                IsFertilizer = Device.IsFertilizer,
                Days = 0x7F
            });
            Device.Schedule.Add(timeslot);
            Device.OnTimeSlotChanged(timeslot, RecordChangeAction.Add);
        }
    }

    [RelayCommand]
    private void DeleteItem(TimeslotViewModel? timeslot)
    {
        // Remove returns false for an item not in the schedule, and then no change is reported.
        if (timeslot != null && Device.Schedule.Remove(timeslot))
        {
            Device.OnTimeSlotChanged(timeslot, RecordChangeAction.Delete);
        }
    }

    [RelayCommand]
    private async Task GoToSettings()
    {
        Device.BeginEditSettings();
        await AppViewModel.OpenViewAsync(DeviceSettingsViewModel.ViewName);
    }

    [RelayCommand]
    private async Task Save()
    {
        await ProjectDevicesViewModel.SaveProjectAsync(AppViewModel, Project);
    }

    [RelayCommand]
    private async Task History()
    {
        await ProjectDevicesViewModel.OpenHistoryAsync(AppViewModel, ViewName, Project, [Device.Id]);
    }

    [RelayCommand]
    private async Task GoBack()
    {
        // Leaves without asking when nothing has changed; with changes, only the answer "yes"
        // leaves.
        if (Device.HasChanged && await _shellService.ShowConfirmationPopup(AppResources.Device_Schedule_Go_Back_Alert) != "yes")
        {
            return;
        }
        await AppViewModel.OpenProjectDevicesAsync(Project);
    }
}
