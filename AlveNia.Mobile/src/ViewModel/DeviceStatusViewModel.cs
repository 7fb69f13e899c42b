/*
 * Observable view model that copies a device schedule's identity, timing settings, timeslots and
 * status readings when it is constructed. After that, UpdateStatus refreshes only the three status
 * readings. Those readings come from the toolkit's ObservableProperty generator, so they raise
 * change notifications; the other properties are plain and raise none.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using AlveNia.Core.Model.Schedule;

namespace AlveNia.Mobile.ViewModel;

public partial class DeviceStatusViewModel : ObservableObject
{
    #region Constructor

    public DeviceStatusViewModel(DeviceSchedule deviceSchedule)
    {
        DeviceId = deviceSchedule.DeviceId;
        DeviceName = deviceSchedule.DeviceName;
        DeviceType = deviceSchedule.DeviceType;
        DeviceVersion = deviceSchedule.DeviceVersion;
        DataVersion = deviceSchedule.DataVersion;
        SleepDuration = deviceSchedule.SleepDuration;
        IdleTime = deviceSchedule.IdleTime;
        Schedule = deviceSchedule.Schedule;
        // Reads through deviceSchedule.DeviceStatus, so construction throws if that nested object
        // is null.
        SignalQuality = deviceSchedule.DeviceStatus.SignalQuality;
        BatteryLevel = deviceSchedule.DeviceStatus.BatteryLevel;
        State = deviceSchedule.DeviceStatus.State;
    }
    #endregion
    #region Properties   
    [ObservableProperty]
    private byte? _batteryLevel;
    [ObservableProperty]
    private byte? _signalQuality;
    [ObservableProperty]
    private byte? _state;

    public ulong DeviceId { get; set; }
    private ushort DeviceVersion { get; set; } = 1;
    private ushort DataVersion { get; set; } = 1;
    private byte DataFormat { get; set; }
    private uint SleepDuration { get; set; } = 5 * 60;
    private uint IdleTime { get; set; } = 10;
    private byte ResetReason { get; set; }
    private ushort? StatusAge { get; set; }
    #endregion

    public ObservableCollection<Timeslot> Schedule { get; set; }

    public string DeviceName { get; set; }
    private string DeviceType { get; set; }

    /// <summary>
    /// Each generated setter raises PropertyChanged only when the value differs; a null argument
    /// clears that reading instead of keeping the old one.
    /// </summary>
    public void UpdateStatus(byte? batteryLevel, byte? state, byte? signalQuality)
    {
        SignalQuality = signalQuality;
        BatteryLevel = batteryLevel;
        State = state;
    }
}
