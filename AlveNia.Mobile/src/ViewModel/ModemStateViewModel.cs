/*
 * Tracks a modem's live status for binding and derives whether the project's schedule matches the
 * device. Update is fed a connection flag and a DeviceStatus; it either copies signal, battery and
 * data version from a running device or clears them, then calls UpdateSyncState. UpdateSyncState
 * compares the project's pending changes and schedule version with the device's data version.
 * Server time is kept current locally: SetServerTime stores a reading and restarts a stopwatch,
 * and RefreshServerTime adds the time elapsed since then.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Diagnostics;
using AlveNia.Core.Model.Schedule;
using AlveNia.Mobile.Model;

namespace AlveNia.Mobile.ViewModel
{
    public partial class ModemStateViewModel : ObservableObject
    {
        /// <summary>
        /// Each field marked ObservableProperty gets a generated public property (ServerTime,
        /// IsConnected and so on) that raises change notifications, so the code assigns through
        /// those properties.
        /// </summary>
        [ObservableProperty]
        private DateTimeOffset? _serverTime;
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
        private UpdateStatuses _updateStatus;

        [ObservableProperty]
        public bool? _modemState;

        [ObservableProperty]
        public bool? _serverState;

        [ObservableProperty]
        public ushort _systemVersion;

        /// <summary>
        /// Data version reported by a running device, or null when none is running; it has no
        /// notification because only UpdateSyncState reads it.
        /// </summary>
        private ushort? _deviceDataVersion;

        private readonly ProjectViewModel _project;
        private readonly Stopwatch _stopwatch = new Stopwatch();
        public ModemStateViewModel(ProjectViewModel project)
        {
            _project = project;
        }

        public void Update(bool isModemConnected, AlveNia.Core.Model.Schedule.DeviceStatus status)
        {
            // A device counts as live only if the modem is connected, a status arrived and its
            // State casts to ByteState.Running; a null status or state takes the clearing branch.
            if (!(isModemConnected
                && status != null
                && status.State.HasValue
                && (ByteState?)status.State == ByteState.Running))
            {
                ServerState = false;

                IsConnected = false;
                SignalQuality = null;
                BatteryLevel = null;
                // Clearing this makes UpdateSyncState report NotConnected unless the project has
                // unsaved changes.
                _deviceDataVersion = null;
            }
            else
            {
                ServerState = true;

                IsConnected = true;
                SignalQuality = status.SignalQuality;
                BatteryLevel = status.BatteryLevel;
                _deviceDataVersion = status.DataVersion;
            }

            // Runs after every update because _deviceDataVersion may have changed in either
            // branch.
            UpdateSyncState();
            // status is read with ?. because it can be null in the clearing branch.
            Console.WriteLine("Modem status => BL:{0}, SQ:{1}, DV:{2}, SV:{3}",
                BatteryLevel, SignalQuality, status?.DataVersion, status?.SystemVersion);
        }
        public void UpdateSyncState()
        {
            UpdateStatuses updateStatus;
            // Unsaved project changes take precedence over any device comparison; otherwise, for
            // example, device version 5 against schedule version 5 gives Synced, and 4 against 5
            // gives UnSynced.
            if (_project.HasChanged)
                updateStatus = UpdateStatuses.UnSaved;
            else if (_deviceDataVersion.HasValue)
                updateStatus = _deviceDataVersion == _project.ScheduleVersion
                    ? UpdateStatuses.Synced
                    : UpdateStatuses.UnSynced;
            else
                updateStatus = UpdateStatuses.NotConnected;
            UpdateStatus = updateStatus;
        }

        public void SetServerTime(DateTimeOffset serverTime)
        {
            ServerTime = serverTime;
            _stopwatch.Restart();
        }

        /// <summary>
        /// If ServerTime is still null, the lifted addition leaves it null; otherwise the elapsed
        /// time is added and the stopwatch restarted, so repeated calls never add the same interval
        /// twice.
        /// </summary>
        public void RefreshServerTime()
        {
            ServerTime = ServerTime + _stopwatch.Elapsed;
            _stopwatch.Restart();
        }
    }
}
