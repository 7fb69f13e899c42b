/*
 * Represents one project for editing: its header fields, its modem state and its DeviceViewModel
 * list, with change tracking against the Project last loaded or saved. Header edits, device edits
 * and changes to the device list all lead to OnChanged with recomputation, and _loading skips the
 * bulk assignments of Load and Save. Save validates, sends ToProject to the state service, then
 * takes the returned project as the new baseline and hands each device its saved counterpart.
 * Dispose detaches the collection handler.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using AlveNia.Core.Model.Persistance;
using AlveNia.Core.Model.Schedule;
using AlveNia.Mobile.Resources.Languages;

namespace AlveNia.Mobile.ViewModel;

/// <summary>
/// A project with its devices. HasChanged compares it with the project as last loaded or saved.
/// </summary>
public partial class ProjectViewModel : EntityViewModel, IDisposable
{
    private readonly IStateService _stateService;
    private Project _source;
    private bool _loading;

    [ObservableProperty] private Guid _id;
    [ObservableProperty] private string _name = string.Empty;
    [ObservableProperty] private int _size;
    [ObservableProperty] private string _location = string.Empty;
    [ObservableProperty] private string _planting = string.Empty;
    [ObservableProperty] private ulong? _modemId;
    [ObservableProperty] private bool _isStandBy;
    [ObservableProperty] private TimeSpan _standByStart;
    [ObservableProperty] private TimeSpan _standByDuration;
    [ObservableProperty] private ushort _scheduleVersion;

    /// <summary>
    /// A new project of the signed-in account.
    /// </summary>
    public ProjectViewModel(ApplicationService appViewModel)
        : this(appViewModel, new Project { AccountId = appViewModel.AccountId, ProjectSchedule = new ProjectSchedule() })
    {
    }

    public ProjectViewModel(ApplicationService appViewModel, Project project)
    {
        _stateService = appViewModel.StateService;
        _source = project;
        // An AccountId on the project wins; the signed-in account fills in when it is null.
        AccountId = project.AccountId ?? appViewModel.AccountId;
        State = new ModemStateViewModel(this);
        Devices = [];
        // Header fields load before any device exists, with _loading set, so none of these
        // assignments counts as an edit.
        Load(project);
        foreach (var device in project.ProjectSchedule?.Devices ?? [])
        {
            // Devices are added before the CollectionChanged handler is attached, so building the
            // list does not mark the project as changed.
            Devices.Add(new DeviceViewModel(this, device));
        }
        foreach (var device in Devices)
        {
            // A second pass is needed because a device's upstream device may come later in the
            // list and could not be found when that device's state was created.
            device.State.OnUpstreamDevicePositionChanged(device.UpstreamDevice);
        }
        Devices.CollectionChanged += OnDevicesChanged;
        ResetFlags();
        IsNew = project.IsNew;
    }

    public string AccountId { get; private set; }
    public ModemStateViewModel State { get; }
    public ObservableCollection<DeviceViewModel> Devices { get; }
    public DeviceViewModel CurrentDevice { get; set; } = DeviceViewModel.None;

    /// <summary>
    /// Without a schedule, a fresh ProjectSchedule's default TimeLine is used, and likewise for
    /// OriginTime.
    /// </summary>
    internal long TimeLine => _source.ProjectSchedule?.TimeLine ?? new ProjectSchedule().TimeLine;
    internal long OriginTime => _source.ProjectSchedule?.OriginTime ?? new ProjectSchedule().OriginTime;

    /// <summary>
    /// The devices another device may be linked to as its pump.
    /// </summary>
    public IEnumerable<DeviceViewModel> AutomaticPumpList => Devices.Where(device => device.IsPump && device.IsAutomatic && device != CurrentDevice);

    /// <summary>
    /// A device of this project that AddCreatedDevice adds once its settings are accepted.
    /// </summary>
    public DeviceViewModel CreateNewDevice(ulong mac, string type)
    {
        // Numbering starts at the device count plus one and moves past taken names. With two
        // devices and "VAct 3" already used, a new VAct is named "VAct 4". The device is not added
        // to Devices here.
        var number = Devices.Count + 1;
        while (Devices.Any(device => device.Name == $"{type} {number}")) number++;
        // A VAct starts with a sleep duration of 60 and other types with 0. isNew makes its
        // ComputeChanges report a header change.
        return new DeviceViewModel(this, new DeviceSchedule
        {
            DeviceId = mac,
            DeviceType = type,
            DeviceName = $"{type} {number}",
            SleepDuration = type == "VAct" ? 60u : 0u
        }, isNew: true);
    }

    public void AddCreatedDevice(DeviceViewModel device)
    {
        // Adding raises CollectionChanged, which recomputes the project's change flags through
        // OnDeviceChanged; the state is then given the device's current upstream device.
        Devices.Add(device);
        device.State.OnUpstreamDevicePositionChanged(device.UpstreamDevice);
    }

    public void RemoveDevice(DeviceViewModel device)
    {
        Devices.Remove(device);
        // Devices that used the removed one as upstream are unlinked. Each assignment is a
        // settings edit of that device, which reports back to this project.
        foreach (var linked in Devices.Where(linked => linked.UpstreamDeviceId == device.Id))
        {
            linked.UpstreamDeviceId = null;
        }
    }

    /// <summary>
    /// Saves the project with its devices. Returns Success, or the server's error code (or a
    /// validation code) as ErrorMessage.
    /// </summary>
    public async Task<ValidationResult> Save()
    {
        // On a validation failure the code is device_invalid if any device has errors, and
        // project_invalid otherwise; SaveProjectAsync maps both to alerts.
        if (!Validate())
        {
            return new ValidationResult(Devices.Any(device => device.HasErrors) ? "device_invalid" : "project_invalid");
        }
        try
        {
            // ToProject runs before any flag is reset, so it still sees which devices and which
            // schedule changed.
            var saved = await _stateService.SaveProjectAsync(AccountId, ToProject());
            _source = saved;
            // _loading keeps these assignments from counting as edits, but a ScheduleVersion
            // change still updates State.
            _loading = true;
            Id = saved.Id;
            AccountId = saved.AccountId ?? AccountId;
            ScheduleVersion = saved.ProjectSchedule?.ScheduleVersion ?? ScheduleVersion;
            _loading = false;
            foreach (var device in Devices)
            {
                // Saved devices are matched by DeviceId; a device missing from the answer keeps
                // its old baseline.
                var savedDevice = saved.ProjectSchedule?.Devices?.FirstOrDefault(d => d.DeviceId == device.Id);
                if (savedDevice != null) device.AcceptSaved(savedDevice);
            }
            ResetFlags();
            State.UpdateSyncState();
            return ValidationResult.Success!;
        }
        catch (Exception ex)
        {
            // Any failure, including a server error, is returned as its message, which callers
            // read as an error code.
            return new ValidationResult(ex.Message);
        }
    }

    public void RollbackChanges()
    {
        _stateService.GetUnmodifiedProject(AccountId, _source);
        // Load restores the header fields from _source with _loading set, so the change flags are
        // recomputed once afterwards.
        Load(_source);
        OnChanged(recomputeChanges: true);
    }

    public Task DeleteProject(Guid id) => _stateService.DeleteProject(AccountId, id);

    public void Dispose()
    {
        Devices.CollectionChanged -= OnDevicesChanged;
    }

    /// <summary>
    /// Called by a device whose settings or timeslots changed.
    /// </summary>
    internal void OnDeviceChanged() => OnChanged(recomputeChanges: true);

    /// <summary>
    /// The core project to send: a changed schedule gets a new version, and so does each changed
    /// device's data.
    /// </summary>
    private Project ToProject()
    {
        // Item3 is the children flag: true when any device changed or the device list differs from
        // the saved one. For example, ScheduleVersion 4 with one edited device sends 5, that
        // device with its DataVersion plus one, and the others with theirs unchanged.
        var scheduleChanged = ComputeChanges().Item3;
        return new Project
        {
            Id = Id,
            AccountId = AccountId,
            UserId = _source.UserId,
            Name = Name,
            Size = Size,
            Location = Location,
            Planting = Planting,
            ModemId = ModemId,
            IsStandBy = IsStandBy,
            StandByStart = StandByStart,
            StandByDuration = StandByDuration,
            ProjectSchedule = new ProjectSchedule
            {
                ScheduleVersion = scheduleChanged ? (ushort)(ScheduleVersion + 1) : ScheduleVersion,
                TimeLine = TimeLine,
                OriginTime = OriginTime,
                Devices = Devices.Select(device => device.ToDeviceSchedule(device.HasChanged)).ToList()
            }
        };
    }

    private void Load(Project project)
    {
        _loading = true;
        Id = project.Id;
        Name = project.Name ?? string.Empty;
        Size = project.Size;
        Location = project.Location ?? string.Empty;
        Planting = project.Planting ?? string.Empty;
        ModemId = project.ModemId;
        IsStandBy = project.IsStandBy;
        StandByStart = project.StandByStart;
        StandByDuration = project.StandByDuration;
        ScheduleVersion = project.ProjectSchedule?.ScheduleVersion ?? 0;
        _loading = false;
    }

    /// <summary>
    /// Any add, remove or move in Devices is handled like a device edit.
    /// </summary>
    private void OnDevicesChanged(object? sender, NotifyCollectionChangedEventArgs e) => OnDeviceChanged();

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        // Only header fields count as edits, and only outside the bulk assignments of Load and
        // Save.
        if (!_loading && e.PropertyName is nameof(Name) or nameof(Size) or nameof(Location) or nameof(Planting)
            or nameof(ModemId) or nameof(IsStandBy) or nameof(StandByStart) or nameof(StandByDuration))
        {
            OnChanged(recomputeChanges: true);
        }
        else if (e.PropertyName is nameof(HasChanged) or nameof(ScheduleVersion))
        {
            // This branch also runs while _loading is set, so a version taken from the server
            // still reaches the modem state's sync display.
            State?.UpdateSyncState();
        }
    }

    protected override (bool, bool, bool) ComputeChanges(bool headerOnly = false)
    {
        // Null text in the source compares as empty, matching Load, so a null saved Name and an
        // empty current Name are equal.
        var header = IsNew || Name != (_source.Name ?? string.Empty) || Size != _source.Size
            || Location != (_source.Location ?? string.Empty) || Planting != (_source.Planting ?? string.Empty)
            || ModemId != _source.ModemId || IsStandBy != _source.IsStandBy
            || StandByStart != _source.StandByStart || StandByDuration != _source.StandByDuration;
        // Device ids are compared in order, so reordering, adding or removing a device counts as a
        // change: saved [A, B] against current [B, A] gives true.
        var savedDevices = _source.ProjectSchedule?.Devices?.Select(device => device.DeviceId) ?? [];
        var children = !headerOnly && (Devices.Any(device => device.HasChanged)
            || !Devices.Select(device => device.Id).SequenceEqual(savedDevices));
        return (header || children, header, children);
    }

    protected override IEnumerable<ValidationResult> ValidateView()
    {
        // Every device is validated rather than stopping at the first failure, and each invalid
        // device yields its own result.
        if (Name.Length < 3)
        {
            yield return new ValidationResult(AppResources.Project_Empty_Name_Message, [nameof(Name)]);
        }
        foreach (var device in Devices.Where(device => !device.Validate()))
        {
            yield return new ValidationResult(AppResources.Alert_Invalid_Device, [nameof(Devices)]);
        }
    }
}
