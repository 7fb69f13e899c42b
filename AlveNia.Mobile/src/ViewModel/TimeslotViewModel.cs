using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using AlveNia.Core.Model.Schedule;
using AlveNia.Mobile.Resources.Languages;

namespace AlveNia.Mobile.ViewModel;

/// <summary>
/// One timeslot of a device: its times and days (Sunday = bit 0 of Days), and where it stands on
/// the weekly timeline now. The timeline is counted in UTC from the schedule's OriginTime, as the
/// server counts it.
/// </summary>
public partial class TimeslotViewModel : ObservableObject
{
    private readonly DeviceViewModel? _device;

    [ObservableProperty] private TimeSpan _startTime;
    [ObservableProperty] private TimeSpan _duration;
    [ObservableProperty] private bool _enabled;
    [ObservableProperty] private bool _isFertilizer;
    [ObservableProperty] private bool _sunday;
    [ObservableProperty] private bool _monday;
    [ObservableProperty] private bool _tuesday;
    [ObservableProperty] private bool _wednesday;
    [ObservableProperty] private bool _thursday;
    [ObservableProperty] private bool _friday;
    [ObservableProperty] private bool _saturday;

    [ObservableProperty] private bool _isNextSchedule;
    [ObservableProperty] private string _nextExecutionDateText = string.Empty;
    [ObservableProperty] private bool _isActive;
    [ObservableProperty] private TimeSpan _remainingTime;
    [ObservableProperty] private TimeSpan _elapsedTime;
    [ObservableProperty] private double _progressValue;
    [ObservableProperty] private Color _progressColor = Colors.Green;

    public TimeslotViewModel(DeviceViewModel? device, Timeslot timeslot)
    {
        _startTime = timeslot.StartTime;
        _duration = timeslot.Duration;
        _enabled = timeslot.Enabled;
        _isFertilizer = timeslot.IsFertilizer;
        _sunday = timeslot.RunsOn(0);
        _monday = timeslot.RunsOn(1);
        _tuesday = timeslot.RunsOn(2);
        _wednesday = timeslot.RunsOn(3);
        _thursday = timeslot.RunsOn(4);
        _friday = timeslot.RunsOn(5);
        _saturday = timeslot.RunsOn(6);
        _device = device;
    }

    public byte Days => (byte)((Sunday ? 1 : 0) | (Monday ? 2 : 0) | (Tuesday ? 4 : 0) | (Wednesday ? 8 : 0)
        | (Thursday ? 16 : 0) | (Friday ? 32 : 0) | (Saturday ? 64 : 0));

    /// <summary>
    /// Time of day the slot ends (a slot may run past midnight).
    /// </summary>
    public TimeSpan EndTime => TimeSpan.FromTicks((StartTime + Duration).Ticks % TimeSpan.TicksPerDay);

    /// <summary>
    /// True when the slot never runs: disabled or no day chosen.
    /// </summary>
    public bool Expired => !Enabled || Days == 0;

    /// <summary>
    /// Start of the running occurrence, or of the next one; null when the slot never runs.
    /// </summary>
    internal DateTime? NextStart { get; private set; }

    public Timeslot ToTimeslot() => new()
    {
        StartTime = StartTime,
        Duration = Duration,
        Enabled = Enabled,
        IsFertilizer = IsFertilizer,
        Days = Days
    };

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        switch (e.PropertyName)
        {
            case nameof(StartTime) or nameof(Duration):
                OnPropertyChanged(nameof(EndTime));
                _device?.OnTimeSlotChanged(this, RecordChangeAction.Update);
                break;
            case nameof(Enabled) or nameof(IsFertilizer) or nameof(Sunday) or nameof(Monday) or nameof(Tuesday)
                or nameof(Wednesday) or nameof(Thursday) or nameof(Friday) or nameof(Saturday):
                OnPropertyChanged(nameof(Expired));
                _device?.OnTimeSlotChanged(this, RecordChangeAction.Update);
                break;
        }
    }

    /// <summary>
    /// Places the slot on the timeline (length timeLine seconds, day i starting i days after
    /// originTime) at utcNow.
    /// </summary>
    internal void Refresh(DateTime utcNow, long timeLine, long originTime)
    {
        const long day = TimeSpan.SecondsPerDay;
        var line = timeLine > 0 ? timeLine : 7 * day;
        long Mod(long x) => (x % line + line) % line;
        var now = Mod(new DateTimeOffset(utcNow, TimeSpan.Zero).ToUnixTimeSeconds() - originTime);
        var duration = (long)Duration.TotalSeconds;

        long? elapsed = null, wait = null;
        for (var i = 0; Enabled && i < Math.Min(7, line / day); i++)
        {
            if ((Days >> i & 1) == 0) continue;
            var since = Mod(now - i * day - (long)StartTime.TotalSeconds);
            if (since < duration)
            {
                elapsed = since;
                break;
            }
            wait = Math.Min(wait ?? long.MaxValue, line - since);
        }

        IsActive = elapsed is not null;
        ElapsedTime = TimeSpan.FromSeconds(elapsed ?? 0);
        RemainingTime = IsActive ? Duration - ElapsedTime : TimeSpan.Zero;
        ProgressValue = IsActive && duration > 0 ? (double)elapsed!.Value / duration : 0;
        ProgressColor = IsFertilizer ? Colors.Orange : Colors.Green;
        NextStart = elapsed is { } e ? utcNow.AddSeconds(-e) : wait is { } w ? utcNow.AddSeconds(w) : null;
        NextExecutionDateText = !Enabled ? AppResources.Schedule_Disabled
            : NextStart is not { } next ? AppResources.Schedule_Not_Scheduled
            : (next.Date - utcNow.Date).Days switch
            {
                0 => AppResources.Schedule_Today,
                1 => AppResources.Schedule_Tomorrow,
                _ => AppResources.ResourceManager.GetString($"Day_{(int)next.DayOfWeek}", AppResources.Culture) ?? next.DayOfWeek.ToString()
            };
    }
}
