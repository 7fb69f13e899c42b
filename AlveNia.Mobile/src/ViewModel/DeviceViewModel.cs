/*
 * Holds one device's editable settings and timeslots for the UI and tracks whether they differ
 * from the DeviceSchedule last loaded or saved. Settings edits go through OnPropertyChanged.
 * Unless a bulk load is running, that recomputes the changed flags, passes the upstream device to
 * State and tells the owning ProjectViewModel. Timeslot edits arrive through OnTimeSlotChanged.
 * ToDeviceSchedule builds the copy that is sent, and AcceptSaved then makes the server's answer
 * the new baseline, while BeginEditSettings and CancelSettings snapshot and restore the settings
 * around a settings page.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using AlveNia.Core.Model.Schedule;
using AlveNia.Mobile.Resources.Languages;

namespace AlveNia.Mobile.ViewModel;

/// <summary>
/// A device of a project: its settings and its timeslots. HasChanged compares them with the last
/// saved DeviceSchedule.
/// </summary>
public partial class DeviceViewModel : EntityViewModel
{
    /// <summary>
    /// Value equality over all seven fields lets a single comparison decide whether any setting
    /// differs from a snapshot or from the saved device.
    /// </summary>
    private readonly record struct Settings(string Name, ulong? UpstreamDeviceId, uint ResumeDelay, uint SleepDuration,
        bool IsFertilizer, bool IsRepeater, bool IsAutomatic);

    private readonly ProjectViewModel? _project;
    private DeviceSchedule _source;
    // The settings as they were when the settings page was opened.
    private Settings _settings;
    /// <summary>
    /// True while LoadSettings assigns the properties, so that OnPropertyChanged does not report
    /// each assignment as an edit.
    /// </summary>
    private bool _loading;

    [ObservableProperty] private string _name = string.Empty;
    [ObservableProperty] private ulong? _upstreamDeviceId;
    [ObservableProperty] private uint _resumeDelay;
    [ObservableProperty] private uint _sleepDuration;
    [ObservableProperty] private bool _isFertilizer;
    [ObservableProperty] private bool _isRepeater;
    [ObservableProperty] private bool _isAutomatic;

    // State of the settings page's controls, kept with the device.
    [ObservableProperty] private bool _hasUpstreamLink;
    [ObservableProperty] private bool _isEnable;
    [ObservableProperty] private bool _isVisible;
    [ObservableProperty] private bool _canLinkPump;
    [ObservableProperty] private bool _hasResumeDelay;
    [ObservableProperty] private bool _isNameValid;
    [ObservableProperty] private string _nameErrorMessage = string.Empty;

    [ObservableProperty] private ushort _dataVersion;
    [ObservableProperty] private TimeslotViewModel? _nextActiveTimeslot;

    /// <summary>
    /// Shared placeholder with no project and an empty schedule. With no project, its upstream
    /// lookup yields null and ReloadSchedule uses a time line and origin of 0.
    /// </summary>
    public static DeviceViewModel None { get; } = new(null, new DeviceSchedule());

    public DeviceViewModel(ProjectViewModel? project, DeviceSchedule source, bool isNew = false)
    {
        _project = project;
        _source = source;
        Id = source.DeviceId;
        Type = source.DeviceType ?? string.Empty;
        _dataVersion = source.DataVersion;
        Schedule = new(source.Schedule.Select(timeslot => new TimeslotViewModel(this, timeslot)));
        _settings = SettingsOf(source);
        LoadSettings(_settings);
        // State is created after LoadSettings, so it receives the upstream device of the loaded
        // UpstreamDeviceId. That is null if the device is not yet in the project's Devices, which
        // is why ProjectViewModel passes it again once every device is added.
        State = new DeviceStateViewModel(this, UpstreamDevice);
        // IsNew is assigned after ResetFlags, so ComputeChanges treats a device built with isNew
        // as changed in its header.
        ResetFlags();
        IsNew = isNew;
        ReloadSchedule();
    }

    public ulong Id { get; }
    public string Type { get; }

    /// <summary>
    /// Anything but a valve actuator drives a pump: it does not sleep and may run automatically.
    /// </summary>
    public bool IsPump => Type != "VAct";

    /// <summary>
    /// Looked up by id in the project's current Devices on every read. It is null when no id is
    /// set, there is no project, or no device has that id.
    /// </summary>
    public DeviceViewModel? UpstreamDevice =>
        UpstreamDeviceId is { } id ? _project?.Devices.FirstOrDefault(device => device.Id == id) : null;

    public DeviceStateViewModel State { get; }
    public ObservableCollection<TimeslotViewModel> Schedule { get; }

    /// <summary>
    /// Compares against the snapshot taken at construction or by BeginEditSettings, not against the
    /// saved device as ComputeChanges does.
    /// </summary>
    public bool HasSettingsChanged => CurrentSettings != _settings;

    // With the settings page's own "changed" flag, these tell that the flag is being turned off.
    public bool IsAutomaticHasBeenDisabled => _settings.IsAutomatic;
    public bool IsFertilizerHasBeenDisabled => _settings.IsFertilizer;

    private Settings CurrentSettings => new(Name, UpstreamDeviceId, ResumeDelay, SleepDuration, IsFertilizer, IsRepeater, IsAutomatic);

    private static Settings SettingsOf(DeviceSchedule device) => new(device.DeviceName ?? string.Empty, device.UpstreamDeviceId,
        device.ResumeDelay, device.SleepDuration, device.IsFertilizer, device.IsRepeater, device.IsAutomatic);

    public override string ToString() => Name;

    /// <summary>
    /// Called when the settings page opens, so that CancelSettings returns to this point.
    /// </summary>
    internal void BeginEditSettings() => _settings = CurrentSettings;

    public void CancelSettings()
    {
        LoadSettings(_settings);
        OnDeviceChanged();
    }

    /// <summary>
    /// Places the timeslots on the timeline again and picks the running or next one.
    /// </summary>
    public void ReloadSchedule()
    {
        // One timestamp for all slots, so they are placed against the same instant. Without a
        // project, the time line and origin fall back to 0.
        var now = DateTime.UtcNow;
        foreach (var timeslot in Schedule)
        {
            timeslot.Refresh(now, _project?.TimeLine ?? 0, _project?.OriginTime ?? 0);
        }
        // The slot with the earliest NextStart wins and slots without one are left out. When none
        // has one, next is null and every IsNextSchedule becomes false.
        var next = Schedule.Where(timeslot => timeslot.NextStart != null).MinBy(timeslot => timeslot.NextStart);
        foreach (var timeslot in Schedule)
        {
            timeslot.IsNextSchedule = timeslot == next;
        }
        NextActiveTimeslot = next;
    }

    /// <summary>
    /// Called after a timeslot of Schedule was added, removed or edited.
    /// </summary>
    public void OnTimeSlotChanged(TimeslotViewModel timeslot, RecordChangeAction action)
    {
        // Re-places the slots first, so NextActiveTimeslot already matches the edited schedule
        // when the project hears of the change.
        ReloadSchedule();
        OnDeviceChanged();
    }

    /// <summary>
    /// DeviceVersion and IdleTime are not edited here and are copied from the last saved device.
    /// With newVersion, DataVersion goes up by one, e.g. 7 becomes 8; in an unchecked context the
    /// ushort cast wraps 65535 to 0.
    /// </summary>
    internal DeviceSchedule ToDeviceSchedule(bool newVersion) => new()
    {
        DeviceId = Id,
        DeviceName = Name,
        DeviceType = Type,
        DeviceVersion = _source.DeviceVersion,
        DataVersion = newVersion ? (ushort)(DataVersion + 1) : DataVersion,
        SleepDuration = SleepDuration,
        IdleTime = _source.IdleTime,
        UpstreamDeviceId = UpstreamDeviceId,
        ResumeDelay = ResumeDelay,
        IsFertilizer = IsFertilizer,
        IsRepeater = IsRepeater,
        IsAutomatic = IsAutomatic,
        Schedule = new(Schedule.Select(timeslot => timeslot.ToTimeslot()))
    };

    /// <summary>
    /// Takes the device as the server saved it.
    /// </summary>
    internal void AcceptSaved(DeviceSchedule saved)
    {
        // The saved device becomes the baseline ComputeChanges compares with; the settings and
        // timeslots shown are kept as they are.
        _source = saved;
        DataVersion = saved.DataVersion;
        ResetFlags();
        State.UpdateSyncState();
    }

    private void LoadSettings(Settings settings)
    {
        // Each assignment still raises PropertyChanged for bindings, but _loading keeps
        // OnPropertyChanged from treating it as an edit. A caller that wants the change reported
        // calls OnDeviceChanged afterwards, as CancelSettings does.
        _loading = true;
        Name = settings.Name;
        UpstreamDeviceId = settings.UpstreamDeviceId;
        ResumeDelay = settings.ResumeDelay;
        SleepDuration = settings.SleepDuration;
        IsFertilizer = settings.IsFertilizer;
        IsRepeater = settings.IsRepeater;
        IsAutomatic = settings.IsAutomatic;
        // The page flags are set only here, from the loaded values. For example, a "VContact"
        // device that is not a fertilizer gets IsVisible and HasResumeDelay but not CanLinkPump,
        // while a "VAct" gets CanLinkPump and neither of the others.
        HasUpstreamLink = UpstreamDeviceId != null;
        IsEnable = !IsFertilizer;
        IsVisible = IsPump;
        CanLinkPump = !IsPump || IsFertilizer;
        HasResumeDelay = Type == "VContact" && !IsFertilizer;
        IsNameValid = Name.Length >= 3;
        NameErrorMessage = string.Empty;
        _loading = false;
    }

    private void OnDeviceChanged()
    {
        OnChanged(recomputeChanges: true);
        // The upstream device is passed again because UpstreamDeviceId may be one of the settings
        // that changed.
        State?.OnUpstreamDevicePositionChanged(UpstreamDevice);
        _project?.OnDeviceChanged();
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (e.PropertyName == nameof(UpstreamDeviceId))
        {
            // UpstreamDevice is computed from UpstreamDeviceId, so bindings to it are told to
            // re-read; this happens even during loading.
            OnPropertyChanged(nameof(UpstreamDevice));
        }
        // Only the seven settings count as edits, and only outside LoadSettings. The page's
        // control flags and DataVersion do not.
        if (!_loading && e.PropertyName is nameof(Name) or nameof(UpstreamDeviceId) or nameof(ResumeDelay)
            or nameof(SleepDuration) or nameof(IsFertilizer) or nameof(IsRepeater) or nameof(IsAutomatic))
        {
            OnDeviceChanged();
        }
        else if (e.PropertyName == nameof(HasChanged))
        {
            State?.UpdateSyncState();
        }
    }

    protected override (bool, bool, bool) ComputeChanges(bool headerOnly = false)
    {
        // Header means the device is new or a setting differs from the saved device. Children
        // means the slot counts differ or a slot differs from the saved slot at the same index, so
        // swapping two slots also counts. For example, three slots against three saved ones where
        // the second has another Duration gives (true, false, true).
        var header = IsNew || CurrentSettings != SettingsOf(_source);
        var children = !headerOnly && (Schedule.Count != _source.Schedule.Count
            || Schedule.Where((timeslot, i) => !Same(timeslot.ToTimeslot(), _source.Schedule[i])).Any());
        return (header || children, header, children);
    }

    /// <summary>
    /// Only these five fields are compared; a difference in any other field of Timeslot does not
    /// count as a change.
    /// </summary>
    private static bool Same(Timeslot a, Timeslot b) => a.StartTime == b.StartTime && a.Duration == b.Duration
        && a.Enabled == b.Enabled && a.IsFertilizer == b.IsFertilizer && a.Days == b.Days;

    protected override IEnumerable<ValidationResult> ValidateView()
    {
        // Length is checked first, and the duplicate check runs only for names of three or more
        // characters, so at most one result is yielded. Names are compared with ==, which is
        // case-sensitive.
        if (Name.Length < 3)
        {
            yield return new ValidationResult(AppResources.Popup_Device_Name_Hint, [nameof(Name)]);
        }
        else if (_project?.Devices.Any(device => device != this && device.Name == Name) == true)
        {
            yield return new ValidationResult(AppResources.Device_Name_Error_Duplicated, [nameof(Name)]);
        }
    }
}
