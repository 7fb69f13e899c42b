/*
 * Holds one device's part of a project schedule: identity, versions, sleep and idle times, an
 * optional upstream device, role flags, timeslots and last status.
 */
using System.Collections.ObjectModel;

namespace AlveNia.Core.Model.Schedule
{
    public class DeviceSchedule
    {
        public ulong DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string DeviceType { get; set; }
        public ushort DeviceVersion { get; set; }
        public ushort DataVersion { get; set; }
        public uint SleepDuration { get; set; }
        public uint IdleTime { get; set; }

        public ulong? UpstreamDeviceId { get; set; }
        public uint ResumeDelay { get; set; }
        public bool IsFertilizer { get; set; }
        public bool IsRepeater { get; set; }
        public bool IsAutomatic { get; set; }

        /// <summary>
        /// Starts empty, so timeslots can be added without a null check.
        /// </summary>
        public ObservableCollection<Timeslot> Schedule { get; set; } = [];

        public DeviceStatus DeviceStatus { get; set; }
    }
}
