using System;

namespace AlveNia.Core.Model.Schedule
{
    public class Timeslot
    {
        /// <summary>
        /// Time of day the slot starts.
        /// </summary>
        public TimeSpan StartTime { get; set; }
        public TimeSpan Duration { get; set; }
        public bool Enabled { get; set; } = true;
        public bool IsFertilizer { get; set; }

        /// <summary>
        /// Bit i is set when the slot runs on day i of the timeline (day 0 is the origin's day).
        /// </summary>
        public byte Days { get; set; }

        public bool RunsOn(int day) => (Days & (1 << day)) != 0;
    }
}
