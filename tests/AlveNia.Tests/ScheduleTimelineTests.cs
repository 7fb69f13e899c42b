using System.Collections.ObjectModel;
using AlveNia.Core.Model.Schedule;

namespace AlveNia.Tests;

public class ScheduleTimelineTests
{
    private const long Week = 604800, Origin = 1714867200; // 2024-05-05, a Sunday
    private const byte Sunday = 1, Tuesday = 4, Saturday = 64;

    private static List<Timeslot> Day(DateTime day, params Timeslot[] slots)
    {
        var timeline = new ScheduleTimeline(new ObservableCollection<Timeslot>(slots), Week, Origin);
        timeline.Compute(day);
        return timeline.GetRange(day).ToList();
    }

    [Fact]
    public void A_day_inside_the_week_gets_the_enabled_slots_of_its_weekday_in_start_order()
    {
        var slots = Day(new DateTime(2026, 12, 15), // a Tuesday
            new Timeslot { StartTime = TimeSpan.FromHours(18), Duration = TimeSpan.FromHours(1), Days = Tuesday },
            new Timeslot { StartTime = TimeSpan.FromHours(6), Duration = TimeSpan.FromHours(2), Days = Tuesday | Sunday },
            new Timeslot { StartTime = TimeSpan.FromHours(9), Duration = TimeSpan.FromHours(1), Days = Sunday },
            new Timeslot { StartTime = TimeSpan.FromHours(12), Duration = TimeSpan.FromHours(1), Days = Tuesday, Enabled = false });

        Assert.Equal([TimeSpan.FromHours(6), TimeSpan.FromHours(18)], slots.Select(s => s.StartTime));
    }

    [Fact]
    public void A_slot_running_past_saturday_midnight_goes_on_into_the_next_week()
    {
        var lateSaturday = new Timeslot { StartTime = TimeSpan.FromHours(23), Duration = TimeSpan.FromHours(2), Days = Saturday };

        var saturday = Assert.Single(Day(new DateTime(2026, 12, 19), lateSaturday));
        Assert.Equal((TimeSpan.FromHours(23), TimeSpan.FromHours(1)), (saturday.StartTime, saturday.Duration));

        var sunday = Assert.Single(Day(new DateTime(2026, 12, 20), lateSaturday));
        Assert.Equal((TimeSpan.Zero, TimeSpan.FromHours(1)), (sunday.StartTime, sunday.Duration));

        Assert.Empty(Day(new DateTime(2026, 12, 21), lateSaturday));
    }
}
