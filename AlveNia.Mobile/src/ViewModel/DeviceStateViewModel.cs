/*
 * Holds the display state of one device for the mobile UI. Update either resets everything to a
 * disconnected state or copies signal, battery and data version, decodes the packed state byte
 * into actuator position, approval and device state, and then derives the sync status and flow
 * state. Flow state combines this device's actuator position with the upstream device's, so
 * callers re-run it through OnUpstreamDevicePositionChanged or Refresh when either side changes.
 * Properties raise change notifications through the toolkit's generated setters.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using AlveNia.Mobile.Model;

namespace AlveNia.Mobile.ViewModel;

public partial class DeviceStateViewModel : ObservableObject
{
    private readonly DeviceViewModel _device;
    private DeviceViewModel? _upstreamDevice;

    /// <summary>
    /// Data version last reported by the device; it is null while disconnected, which sends
    /// UpdateSyncState to Unknown unless the device has local changes.
    /// </summary>
    private ushort? _deviceDataVersion;
    /// <summary>
    /// Evaluated on every read; when the display is 350 wide or less, Update hides both the signal
    /// and the battery indicators.
    /// </summary>
    private bool _isLowResolution => DeviceDisplay.Current.MainDisplayInfo.Width <= 350;

    [ObservableProperty]
    private bool _isConnected;

    [ObservableProperty]
    private bool _showBattery;

    [ObservableProperty]
    private byte? _batteryLevel;

    [ObservableProperty]
    private byte? _signalQuality;

    [ObservableProperty]
    private bool _showSignal;

    [ObservableProperty]
    private ActuatorPositions _actuatorPosition;

    [ObservableProperty]
    private ActuatorApprovals _approvalState;

    [ObservableProperty]
    private DeviceStates _deviceState;

    [ObservableProperty]
    private ActuatorPositions _flowState;

    [ObservableProperty]
    private string _timeToWakeup = string.Empty;

    [ObservableProperty]
    private UpdateStatuses _updateStatus;

    [ObservableProperty]
    private bool _HasFailed;

    public event PropertyChangedEventHandler? UpstreamDeviceStateChanged;

    public DeviceStateViewModel(DeviceViewModel device, DeviceViewModel? upstreamDevice)
    {
        _device = device;
        _upstreamDevice = upstreamDevice;
        // Assigns the backing field directly, so no change notification fires during construction;
        // ActuatorPosition still holds its default value here, and the Update call below
        // recomputes FlowState after resetting to disconnected.
        _flowState = ComputeFlowState();

        Update(false, null);
    }

    /// <summary>
    /// A root device mirrors its own position; otherwise Running needs both devices running, a
    /// non-running own position passes through, and a running device under a non-running upstream
    /// reports Stopped. For example, upstream Stopped and this device Running gives Stopped.
    /// </summary>
    private ActuatorPositions ComputeFlowState()
    {
        if (_upstreamDevice is null)
        {
            // No upstream device, so this is the root device in the graph
            return ActuatorPosition;
        }

        if (_upstreamDevice?.State.ActuatorPosition == ActuatorPositions.Running && ActuatorPosition == ActuatorPositions.Running)
        {
            return ActuatorPositions.Running;
        }

        return ActuatorPosition != ActuatorPositions.Running ? ActuatorPosition : ActuatorPositions.Stopped;
    }

    public bool IsRunning => ActuatorPosition == ActuatorPositions.Running;

    public void Update(bool isModemConnected, AlveNia.Core.Model.Schedule.DeviceStatus? status)
    {
        // A State of 0 is treated the same as a missing state.
        if (!isModemConnected || status is null || status.State is null or 0)
        {
            IsConnected = false;
            SignalQuality = null;
            BatteryLevel = null;
            _deviceDataVersion = null;

            ActuatorPosition = ActuatorPositions.Disconnected;
            ApprovalState = ActuatorApprovals.None;
            DeviceState = DeviceStates.DeviceInit;
            // Local unsaved edits still show as Modified even with no connection.
            UpdateStatus = _device.HasChanged ? UpdateStatuses.Modified : UpdateStatuses.Unknown;

            // regardless of whether or not the device is connected, the flow state is still
            // calculated, because if this device is closed, downstream devices won't be able
            // to receive water
            FlowState = ComputeFlowState();

            return;
        }

        IsConnected = true;
        SignalQuality = status.SignalQuality;
        BatteryLevel = status.BatteryLevel;
        _deviceDataVersion = status.DataVersion;

        // Must run after _deviceDataVersion is set, because the comparison reads it.
        UpdateSyncState();

        // low resolution screens have very limited space so the battery will take precedence
        ShowSignal = !_isLowResolution && status.SignalQuality != null && status.SignalQuality > 0;
        ShowBattery = !_isLowResolution && status.BatteryLevel != null && status.BatteryLevel > 0;

        var decoded = Decode(status?.State);
        ActuatorPosition = decoded.ActuatorPosition;
        ApprovalState = decoded.ActuatorApproval;
        DeviceState = decoded.DevState;

        FlowState = ComputeFlowState();

        Console.WriteLine("Device status [{0}] => STE:{1}, AP={2}; AS={3}, BL:{4}, SQ:{5}, DV:{6}, AGE:{7}",
            _device.Id,
            DeviceState,
            ActuatorPosition,
            ApprovalState,
            BatteryLevel,
            SignalQuality,
            status?.DataVersion,
            status?.StatusAge
        );
    }

    public void UpdateSyncState()
    {
        // Arm order matters: local changes win over the version check; a matching reported version
        // gives Synced, a differing one Outdated, and no reported version Unknown.
        UpdateStatus = _device switch
        {
            { HasChanged: true } => UpdateStatuses.Modified,
            { } when _deviceDataVersion is { } d && d == _device.DataVersion => UpdateStatuses.Synced,
            { } when _deviceDataVersion is not null => UpdateStatuses.Outdated,
            _ => UpdateStatuses.Unknown
        };
    }

    /// <summary>
    /// Byte layout: the high nibble is the device state, low bits 0–1 the actuator position, and
    /// bits 2–3 the approval. For example, 0x25 gives device state 2 and low nibble 5, so position
    /// 5&amp;3=1 and approval (5&gt;&gt;2)&amp;3=1.
    /// </summary>
    public static (ActuatorPositions ActuatorPosition, ActuatorApprovals ActuatorApproval, DeviceStates DevState) Decode(byte? stateValue)
    {
        const byte NibbleMask = 0x0F;

        if (stateValue is null)
        {
            // A null state yields Undefined, whereas Update's disconnected path sets Disconnected.
            return (ActuatorPositions.Undefined, ActuatorApprovals.None, DeviceStates.DeviceInit);
        }

        var raw = (byte) stateValue;

        var deviceState = (DeviceStates)((raw >> 4) & NibbleMask);

        var actuatorBits = (byte)(raw & NibbleMask);
        var actuatorPosition = (ActuatorPositions)(actuatorBits & 3);
        var actuatorApproval = (ActuatorApprovals)((actuatorBits >> 2) & 3);

        return (actuatorPosition, actuatorApproval, deviceState);
    }

    public void OnUpstreamDevicePositionChanged(DeviceViewModel upstreamDevice)
    {
        // Replaces the upstream reference given at construction before recomputing.
        _upstreamDevice = upstreamDevice;
        FlowState = ComputeFlowState();
    }

    /// <summary>
    /// Recomputes the flow state.
    /// </summary>
    public void Refresh()
    {
        FlowState = ComputeFlowState();
    }
}
