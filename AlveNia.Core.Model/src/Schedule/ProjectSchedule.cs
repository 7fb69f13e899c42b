using System.Collections.Generic;

namespace AlveNia.Core.Model.Schedule
{
    public class ProjectSchedule
    {
        public ushort ScheduleVersion { get; set; }

        /// <summary>
        /// Length of the repeating schedule in seconds: one week.
        /// </summary>
        public long TimeLine { get; set; } = 604800;

        /// <summary>
        /// Unix time of the timeline's first day (2024-05-05, a Sunday).
        /// </summary>
        public long OriginTime { get; set; } = 1714867200;

        public List<DeviceSchedule> Devices { get; set; } = [];
    }
}
