/*
 * Lets the user edit the settings of the project's current device through a working copy held in
 * observable properties, which the constructor fills from the device. Changes to certain
 * properties cascade through OpPropertyChanged to keep dependent flags consistent. Accept
 * validates the copy, writes it back through UpdateDevice and navigates to the device schedule,
 * sometimes after asking to unlink pumps or drop fertilizer timeslots. GoBack either discards the
 * edits or validates a new device. Delete removes the device from the project. Device and Project
 * are shared with ApplicationService, so every write-back changes state that other views see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlveNia.Mobile.Resources.Languages;
using AlveNia.Mobile.Components;
using AlveNia.Core.Model.Persistance;

namespace AlveNia.Mobile.ViewModel;

public partial class DeviceSettingsViewModel : PageViewModel
{
    private readonly IStateService _stateService;
    private readonly IShellService _shellService;
    /// <summary>
    /// These are captured once at construction so Accept can tell which toggles the user flipped.
    /// The linked flag is taken from HasUpstreamLink, not from UpstreamDeviceId.
    /// </summary>
    private readonly bool _isInitialyAutomatic;
    private readonly bool _isInitialyFertilizer;
    private readonly bool _isInitialyLinked;

    /// <summary>
    /// Each generated property raises PropertyChanged only when its value actually changes, and
    /// OpPropertyChanged listens for that.
    /// </summary>
    [ObservableProperty] private string _deviceName;
    [ObservableProperty] private bool _isDeviceLinked;
    [ObservableProperty] private ulong? _upstreamDeviceId;
    [ObservableProperty] private uint _resumeDelay;
    [ObservableProperty] private bool _isFertilizer;
    [ObservableProperty] private bool _isRepeater;
    [ObservableProperty] private bool _hasUpstreamLink;
    [ObservableProperty] private bool _canLinkPump;
    [ObservableProperty] private bool _hasResumeDelay;
    [ObservableProperty] private bool _isEnable;
    [ObservableProperty] private bool _isAutomatic;
    [ObservableProperty] private string _nameErrorMessage;
    [ObservableProperty] private bool _isNameValid;
    [ObservableProperty] private bool _linkPumpSectionVisibility;
    [ObservableProperty] private bool _isNameLengthError;
    [ObservableProperty] private DeviceViewModel _selectedUpstreamDevice;
    /// <summary>
    /// Holds a display string such as "2 min". UpdateSleepDuration maps it back to seconds.
    /// </summary>
    [ObservableProperty] private string _selectedSleepDuration = null!;

    public static string ViewName { get; set; }= null!;
    public bool IsVisible {get; set;}
    public DeviceViewModel Device { get; }
    public ProjectViewModel Project { get; }
    public List<DeviceViewModel> AutomaticPumpList { get; }
    /// <summary>
    /// Each of these compares a live toggle with its construction-time value. Accept uses them to
    /// choose which confirmation path runs.
    /// </summary>
    public bool IsAutomaticScheduleChanged => IsAutomatic != _isInitialyAutomatic;
    public bool IsFertilizerScheduleChanged => IsFertilizer != _isInitialyFertilizer;
    public bool IsLinkPumpChanged => IsDeviceLinked != _isInitialyLinked;
    /// <summary>
    /// Static event, raised with a null sender. Accept raises it only when the device's link status
    /// flips between no upstream device and some upstream device.
    /// </summary>
    public static event EventHandler<DeviceViewModel>? DeviceUpdated;

    public DeviceSettingsViewModel(ApplicationService appViewModel)
        : base(appViewModel)
    {
        _shellService = appViewModel.ShellService;
        _stateService = appViewModel.StateService;
        Project = appViewModel.CurrentProject;
        Device = Project.CurrentDevice;
        _deviceName = Device.Name;
        _upstreamDeviceId = Device.UpstreamDeviceId;
        _resumeDelay = Device.ResumeDelay;
        _isFertilizer = Device.IsFertilizer;
        _isRepeater = Device.IsRepeater;
        _hasUpstreamLink = Device.HasUpstreamLink;
        // The device counts as linked when it has an upstream id, whatever HasUpstreamLink says.
        _isDeviceLinked = Device.UpstreamDeviceId != null;
        NameErrorMessage = Device.NameErrorMessage;
        IsNameValid = Device.IsNameValid;
        IsAutomatic = Device.IsAutomatic;
        IsEnable = Device.IsEnable;
        IsVisible = Device.IsVisible;
        CanLinkPump = Device.CanLinkPump;
        HasResumeDelay = Device.HasResumeDelay;
        // Integer division rounds down, so 150 seconds shows as "2 min". Anything under 60 shows
        // as "0 min".
        _selectedSleepDuration = $"{Device.SleepDuration / 60} min";
        _isInitialyAutomatic = Device.IsAutomatic;
        _isInitialyFertilizer = Device.IsFertilizer;
        AutomaticPumpList = Project.AutomaticPumpList.ToList();
        // This is null when there is no upstream id or no device matches it. The null-forgiving
        // operator only silences the compiler.
        _selectedUpstreamDevice = Project.Devices.FirstOrDefault(dvc => dvc.Id == _upstreamDeviceId)!;
        _isInitialyLinked = Device.HasUpstreamLink;
        // The handler is subscribed last so the property assignments above run no validation or
        // cascade.
        PropertyChanged += OpPropertyChanged;
    }

    /// <summary>
    /// The handlers set further properties, so one change can ripple. For example, IsFertilizer
    /// turning false can set HasUpstreamLink false, which clears SelectedUpstreamDevice, which in
    /// turn sets IsDeviceLinked false.
    /// </summary>
    private void OpPropertyChanged(object? sender,System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(DeviceName))
        {
            ValidateDeviceName();
        }
        if (e.PropertyName == nameof(HasUpstreamLink))
        {
            OnUpstreamLinkChanged();
        }
        if (e.PropertyName == nameof(SelectedUpstreamDevice))
        {
            OnLinkedDeviceChanged();
        }
        if (e.PropertyName == nameof(IsFertilizer))
        {
            OnIsFertilizerChanged();
        }
    }

    /// <summary>
    /// Clearing the selection fires OnLinkedDeviceChanged, which also resets IsDeviceLinked.
    /// </summary>
    private void OnUpstreamLinkChanged()
    {
        if (!HasUpstreamLink)
        {
            UpstreamDeviceId = null;
            SelectedUpstreamDevice = null!;
        }
    }

    /// <summary>
    /// A fertilizer device is forced to be automatic, to have a pump link and to have no resume
    /// delay, and it is disabled. Otherwise the flags come from Device.Type. For a "VContact" that
    /// was automatic: CanLinkPump becomes false (clearing the link), HasResumeDelay becomes true
    /// and IsAutomatic stays true. A "VAct" always loses IsAutomatic.
    /// </summary>
    private void OnIsFertilizerChanged()
    {
        if (IsFertilizer)
        {
            IsAutomatic = true;
            CanLinkPump = true;
            HasUpstreamLink = true;
            HasResumeDelay = false;
            IsEnable = false;
        }
        else
        {
            CanLinkPump = Device.Type == "VAct";
            HasUpstreamLink = CanLinkPump;
            HasResumeDelay = Device.Type == "VContact";
            IsAutomatic = Device.Type != "VAct" && IsAutomatic;
            IsEnable = true;
        }
    }

    /// <summary>
    /// Keeps the id and the linked flag in step with the picker. A null selection gives a null id
    /// and not linked.
    /// </summary>
    private void OnLinkedDeviceChanged()
    {
        UpstreamDeviceId = SelectedUpstreamDevice?.Id;
        IsDeviceLinked = UpstreamDeviceId != null;
    }

    /// <summary>
    /// Length is checked first, so a two-letter duplicate gets the length hint. Other devices are
    /// excluded by Id, so keeping the device's own name is not a duplicate. The name comparison is
    /// case-sensitive.
    /// </summary>
    private void ValidateDeviceName()
    {
        if (DeviceName.Length < 3)
        {
            IsNameValid = false;
            NameErrorMessage = AppResources.Popup_Device_Name_Hint;
        }
        else if (Project.Devices.Where(dvc => dvc.Id != Device.Id).Select(dvc=>dvc.Name).Contains(DeviceName))
        {
            IsNameValid = false;
            NameErrorMessage = AppResources.Device_Name_Error_Duplicated;
        }
        else
        {
            IsNameValid = true;
            NameErrorMessage = string.Empty;
        }
    }

    /// <summary>
    /// "3 min" becomes 180. Any other string, including "0 min", falls back to 60 for "VAct" and 0
    /// otherwise.
    /// </summary>
    private void UpdateSleepDuration()
    {
        Device.SleepDuration = SelectedSleepDuration switch
        {
            "1 min" => 60,
            "2 min" => 120,
            "3 min" => 180,
            "4 min" => 240,
            "5 min" => 300,
            _ => Device.Type == "VAct" ? 60u : 0u
        };
    }

    public async Task OnAppearing()
    {
            
    }

    [RelayCommand]
    public async Task Accept()
    {
        // The id is dropped before the fertilizer check, so a device without an allowed, active
        // link fails that check.
        if (!IsDeviceLinked || !CanLinkPump)
        {
            UpstreamDeviceId = null;
        }

        // Both checks return before Device or Project is modified.
        if (IsFertilizer && !UpstreamDeviceId.HasValue)
        {
            await Shell.Current.DisplayAlert(AppResources.Alert_Title_Error,
                AppResources.Alert_Connect_Device_To_Pump, AppResources.Alert_Button_OK);
            return;
        }

        // A project may hold at most one fertilizer device. This device is excluded by Id, so
        // re-saving it is allowed.
        if (IsFertilizer && Project.Devices.Where(dvc=>dvc.Id!=Device.Id).Any(dvc => dvc.IsFertilizer))
        {
            await Shell.Current.DisplayAlert(AppResources.Alert_Title_Error,
                AppResources.Device_Settings_Unique_fertilizer_Alert, AppResources.Alert_Button_OK);
            return;
        }

        // A device stays new until the project is saved, and may already have been added.
        if (Device.IsNew && !Project.Devices.Contains(Device))
        {
            Project.AddCreatedDevice(Device);
            Project.CurrentDevice = Device;
        }

        // If nothing is selected, setting this false triggers OnUpstreamLinkChanged, which clears
        // UpstreamDeviceId.
        HasUpstreamLink = SelectedUpstreamDevice != null;
        // The query is deferred, so Any and the later foreach each re-read the current links.
        var linkedDevices = Project.Devices.Where(dvc => dvc.UpstreamDeviceId == Device.Id);

        // If the user declines either popup, nothing is written to Device and the page stays open.
        if (IsAutomaticScheduleChanged && Device.IsAutomaticHasBeenDisabled && linkedDevices.Any())
        {
            var unusedDisplay = new WaitingOverlay();
            var popupContent = AppResources.Alert_Unlink_Pump;
            var selection = await _shellService.ShowConfirmationPopup(popupContent);

            if (selection == "yes")
            {
                // Every device fed by this one is detached before the settings are saved.
                foreach (var linkedDevice in linkedDevices)
                {
                    linkedDevice.UpstreamDeviceId = null;
                }

                UpdateDevice();
                Device.ReloadSchedule();
                await AppViewModel.OpenDeviceScheduleAsync(Device);
            }
        }
        else if (IsFertilizerScheduleChanged && Device.IsFertilizerHasBeenDisabled)
        {
            var unusedDisplay = new WaitingOverlay();

            if (await _shellService.ShowConfirmationPopup(AppResources.Alert_Unlink_Fertilizer_Schedules) == "yes")
            {
                foreach (var projectDevice in Project.Devices)
                {
                    // ToList snapshots the matching slots, so Remove does not alter the sequence
                    // being enumerated. Each removal is reported as a Delete change.
                    foreach (var fertilizerTimeslot in projectDevice.Schedule.Where(sch => sch.IsFertilizer && sch.Enabled)
                                 .ToList())
                    {
                        projectDevice.Schedule.Remove(fertilizerTimeslot);
                        projectDevice.OnTimeSlotChanged(fertilizerTimeslot, RecordChangeAction.Delete);
                    }
                }

                UpdateDevice();
                Device.ReloadSchedule();
                await _shellService.GoToAsync("DeviceScheduleView");
            }
        }
        else
        {
            UpdateDevice();
            // UpdateDevice has already run, so the reload sees the new IsAutomatic.
            if (IsAutomaticScheduleChanged)
            {
                Device.ReloadSchedule();
            }

            // Switching from one upstream device to another does not raise the event. Going from
            // unlinked to upstream id 5 does.
            if (Device.HasChanged 
                &&( (!_isInitialyLinked && UpstreamDeviceId!=null)
                    || (_isInitialyLinked && UpstreamDeviceId ==null)))
            {
                DeviceUpdated?.Invoke(null, Device);
            }
            Device.State.Refresh();
            await AppViewModel.OpenDeviceScheduleAsync(Device);
        }
    }

    /// <summary>
    /// Copies every edited value onto the shared Device, then converts the sleep duration string to
    /// seconds.
    /// </summary>
    private void UpdateDevice()
    {
        Device.Name = DeviceName;
        Device.UpstreamDeviceId = UpstreamDeviceId;
        Device.ResumeDelay = ResumeDelay;
        Device.IsFertilizer = IsFertilizer;
        Device.IsRepeater = IsRepeater;
        Device.HasUpstreamLink = HasUpstreamLink;
        Device.NameErrorMessage = NameErrorMessage;
        Device.IsNameValid = IsNameValid;
        Device.IsAutomatic = IsAutomatic;
        Device.IsEnable = IsEnable;
        Device.IsVisible = IsVisible;
        Device.CanLinkPump = CanLinkPump;
        Device.HasResumeDelay = HasResumeDelay;
        UpdateSleepDuration();
    }

    [RelayCommand]
    public async Task Delete()
    {
        // Returns silently, with no message to the user.
        if (!Device.CanDelete)
        {
            return;
        }

        var selection = await _shellService.ShowConfirmationPopup(AppResources.Popup_Delete_Device_Message);

        if (selection == "yes")
        {
            // The overlay is closed in finally, whether removal succeeds or throws.
            var waitingOverlay = _shellService.ShowWaitingOverlay();

            try
            {
                Project.RemoveDevice(Device);
                await AppViewModel.OpenProjectDevicesAsync(Project);
            }
            catch (Exception ex)
            {
                // Exceptions are matched by message text. Navigation happens only when
                // RemoveDevice did not throw.
                switch (ex.Message)
                {
                    case "Unauthorized_Account":
                        await _shellService.DisplayAlert(AppResources.Alert_Title_Error,
                            AppResources.Alert_Account_Unauthorized, AppResources.Alert_Button_OK);
                        break;
                    case "User_Unidentified":
                        await _shellService.DisplayAlert(AppResources.Alert_Title_Error,
                            AppResources.Alert_User_Unidentified, AppResources.Alert_Button_OK);
                        break;
                    default:
                        await _shellService.DisplayAlert(AppResources.Alert_Title_Error,
                            AppResources.Alert_External_Error, AppResources.Alert_Button_OK);
                        break;
                }
            }
            finally
            {
                waitingOverlay.Close();
            }
        }
    }

    [RelayCommand]
    public async Task GoBack()
    {
        HasUpstreamLink = SelectedUpstreamDevice != null;

        // For a new device, the edits are not copied onto Device here. Coming from "ScanDevice"
        // skips validation entirely.
        if (Device.IsNew)
        {
            if (AppViewModel.PreviousView == "ScanDevice")
            {
                await AppViewModel.OpenDeviceScheduleAsync(Device);
                return;
            }
            else
            {
                if (Device.Validate())
                {
                    await AppViewModel.OpenDeviceScheduleAsync(Device);
                    return;
                }
                else
                {
                    await _shellService.DisplayAlert(AppResources.Alert_Title_Error, AppResources.Alert_Invalid_Device_Settings, AppResources.Alert_Button_OK);
                    return;
                }
            }
        }
        else
        {
            // The edits are written back first so HasSettingsChanged can compare them. Answering
            // "yes" then calls CancelSettings, and any other answer keeps the user on the page.
            UpdateDevice();
            if (Device.HasSettingsChanged)
            {
                if (await _shellService.ShowConfirmationPopup(AppResources.Device_Settings_Go_Back_Alert) == "yes")
                {
                    Device.CancelSettings();
                }
                else
                {
                    return;
                }
            }
        }
        await AppViewModel.OpenDeviceScheduleAsync(Device);
    }

    [RelayCommand]
    public void ComputeResumeDelay(string? time)
    {
        if (string.IsNullOrWhiteSpace(time))
        {
            return;
        }
        // Only these three values are accepted. Any other string, including null or whitespace,
        // leaves ResumeDelay unchanged.
        if (time == "300" || time == "600" || time == "900")
        {
            ResumeDelay = uint.Parse(time);
        }
    }
}
