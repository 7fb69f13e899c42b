/*
 * Splits a device's enabled timeslots into per-date lists of occurrences for a schedule that
 * repeats over a whole number of days. Compute must run for a date before GetRange returns its
 * slots. Results stay cached by date until that date is computed again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AlveNia.Core.Model.Schedule
{
    /// <summary>
    /// Places a device's timeslots on the days of a timeline that starts at OriginTime and
    /// repeats every TimeLine seconds. A slot that runs past midnight goes on at the start of the
    /// next timeline day.
    /// </summary>
    public class ScheduleTimeline
    {
        private static readonly TimeSpan OneDay = TimeSpan.FromDays(1);

        private readonly ObservableCollection<Timeslot> _schedule;
        private readonly int _daysInTimeLine;
        private readonly DateTime _originDay;
        private readonly Dictionary<DateTime, List<Timeslot>> _days = [];

        public ScheduleTimeline(ObservableCollection<Timeslot> schedule, long timeLine, long originTime)
        {
            _schedule = schedule;
            // 604800 seconds gives 7 days; anything under one day counts as 1, so the modulo never
            // divides by zero.
            _daysInTimeLine = Math.Max(1, (int)(timeLine / (long)OneDay.TotalSeconds));
            _originDay = DateTimeOffset.FromUnixTimeSeconds(originTime).UtcDateTime.Date;
        }

        public int DayOfTimeLine(DateTime day)
        {
            // The C# remainder keeps the sign: two days before the origin gives -2, which is
            // corrected to 5 for a 7-day timeline.
            var days = (int)(day.Date - _originDay).TotalDays % _daysInTimeLine;
            return days < 0 ? days + _daysInTimeLine : days;
        }

        public void Compute(DateTime day)
        {
            var today = DayOfTimeLine(day);
            var yesterday = (today + _daysInTimeLine - 1) % _daysInTimeLine;
            var slots = new List<Timeslot>();

            foreach (var timeslot in _schedule.Where(t => t.Enabled))
            {
                // A slot starting at 22:00 for 3h on day 2 yields 22:00 for 2h on day 2 and 00:00
                // for 1h on day 3.
                var end = timeslot.StartTime + timeslot.Duration;
                if (timeslot.RunsOn(today))
                {
                    slots.Add(Occurrence(timeslot, timeslot.StartTime, (end > OneDay ? OneDay : end) - timeslot.StartTime, today));
                }
                if (timeslot.RunsOn(yesterday) && end > OneDay)
                {
                    slots.Add(Occurrence(timeslot, TimeSpan.Zero, end - OneDay, today));
                }
            }
            _days[day.Date] = slots.OrderBy(t => t.StartTime).ToList();
        }

        public IEnumerable<Timeslot> GetRange(DateTime day)
            => _days.TryGetValue(day.Date, out var slots) ? slots : [];

        /// <summary>
        /// Days carries only the bit of the day the occurrence was placed on.
        /// </summary>
        private static Timeslot Occurrence(Timeslot timeslot, TimeSpan start, TimeSpan duration, int day) => new()
        {
            StartTime = start,
            Duration = duration,
            Enabled = true,
            IsFertilizer = timeslot.IsFertilizer,
            Days = (byte)(1 << day)
        };
    }
}
