// Stand-in for the backend's data store: catalogue, subscriptions, tokens, projects and events, all in memory.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Backend;

public record ProjectDto(Guid Id, string AccountId, string UserId, string Name, int Size, string Location, string Planting,
    ulong? ModemId, bool IsStandBy, TimeSpan StandByStart, TimeSpan StandByDuration, ProjectScheduleDto? ProjectSchedule);
public record ProjectScheduleDto(ushort ScheduleVersion, long TimeLine, long OriginTime, DeviceScheduleDto[]? Devices);
public record DeviceScheduleDto(ulong DeviceId, string DeviceName, string DeviceType, ushort DeviceVersion, ushort DataVersion,
    uint SleepDuration, uint IdleTime, ulong? UpstreamDeviceId, uint ResumeDelay, bool IsFertilizer, bool IsRepeater, bool IsAutomatic,
    TimeslotDto[]? Schedule);
public record TimeslotDto(TimeSpan StartTime, TimeSpan Duration, bool Enabled, bool IsFertilizer, byte Days);
public record DeviceStatus(ulong DeviceId, byte? State, byte? BatteryLevel, byte? SignalQuality, ushort? DataVersion, ushort? StatusAge, string? SystemVersion);
public record StatusReport(bool Connected, DateTime ReportDate, DeviceStatus[] DevicesStatus);
public record HistoryStatus(string Message, DateTimeOffset Datetime, string Level, string Type);
public record HistoryFilter(string? ProjectId, ulong[]? DeviceIDs, int Page, int Row);
public record Hardware(ulong Id, string? Type, byte Battery, byte Signal);
record Catalogue(Hardware[] Modems, Hardware[] Devices);
record Event(Guid ProjectId, ulong? DeviceId, HistoryStatus Status);

public class Subscription
{
    public string Id { get; set; }
    public string PhoneNumber { get; set; }
    public string UserName { get; set; }
    public bool IsConfirmed { get; set; }
    public bool IsActive { get; set; }
    [JsonIgnore] public string Pin { get; set; }
}

// Every member is used under lock (store).
public class Store
{
    public readonly Dictionary<ulong, Hardware> Modems, Devices;
    public readonly List<Subscription> Subscriptions = [];
    public readonly Dictionary<Guid, ProjectDto> Projects = [];
    private readonly Dictionary<string, (string SubscriptionId, DateTimeOffset Expires)> _accessTokens = [];
    private readonly Dictionary<string, string> _refreshTokens = [];
    private readonly List<Event> _events = [];

    public Store()
    {
        var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalogue.json"));
        var c = JsonSerializer.Deserialize<Catalogue>(json, new JsonSerializerOptions(JsonSerializerOptions.Web) { ReadCommentHandling = JsonCommentHandling.Skip })!;
        Modems = c.Modems.ToDictionary(m => m.Id);
        Devices = c.Devices.ToDictionary(d => d.Id);
    }

    public void SendPin(Subscription sub)
    {
        sub.Pin = RandomNumberGenerator.GetInt32(10000).ToString("D4");
        Console.WriteLine($"[SMS] to {sub.PhoneNumber}: PIN {sub.Pin}");
        Console.Out.Flush();
    }

    public (string Access, string Refresh) IssueTokens(string subscriptionId)
    {
        var access = NewToken();
        var refresh = NewToken();
        _accessTokens[access] = (subscriptionId, DateTimeOffset.UtcNow.AddSeconds(3600));
        _refreshTokens[refresh] = subscriptionId;
        return (access, refresh);
    }

    public Subscription? ByAccessToken(string token) =>
        _accessTokens.TryGetValue(token, out var t) && t.Expires > DateTimeOffset.UtcNow ? Confirmed(t.SubscriptionId) : null;

    public Subscription? ByRefreshToken(string token) => _refreshTokens.TryGetValue(token, out var id) ? Confirmed(id) : null;

    private Subscription? Confirmed(string id) => Subscriptions.FirstOrDefault(s => s.Id == id && s.IsConfirmed);

    private static string NewToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    public ProjectDto? Find(string accountId, Guid id) => Projects.GetValueOrDefault(id) is { } p && p.AccountId == accountId ? p : null;

    // Creates (id null) or replaces a project; returns the saved project, or the HTTP status and error code.
    public (ProjectDto? Saved, int Status, string Error, ulong? OldModemId) Save(string accountId, Guid? id, ProjectDto p)
    {
        var old = id is { } i ? Find(accountId, i) : null;
        if (id is not null && old is null) return (null, 404, "Not_Found", null);
        if (p.ModemId is { } m)
        {
            if (!Modems.ContainsKey(m)) return (null, 404, "Modem_NotFound", null);
            if (Projects.Values.Any(o => o.ModemId == m && o.Id != id)) return (null, 409, "Modem_Already_Assigned", null);
        }
        var devices = p.ProjectSchedule?.Devices ?? [];
        if (devices.Any(d => !Devices.ContainsKey(d.DeviceId))) return (null, 400, "device_invalid", null);

        var saved = p with { Id = id ?? Guid.NewGuid(), AccountId = accountId };
        Projects[saved.Id] = saved;
        Log(saved.Id, null, old is null ? "Project_Created" : "Project_Saved", $"Project {saved.Name} {(old is null ? "created" : "saved")}");
        if (old?.ModemId is { } om && om != saved.ModemId) Log(saved.Id, null, "Modem_Unassigned", $"Modem {om} unassigned");
        if (saved.ModemId is { } nm && nm != old?.ModemId) Log(saved.Id, null, "Modem_Assigned", $"Modem {nm} assigned");
        var before = old?.ProjectSchedule?.Devices?.Select(d => d.DeviceId).ToList() ?? [];
        var after = devices.Select(d => d.DeviceId).ToList();
        foreach (var d in after.Except(before)) Log(saved.Id, d, "Device_Paired", $"Device {d} added");
        foreach (var d in before.Except(after)) Log(saved.Id, d, "Device_Unpaired", $"Device {d} removed");
        return (saved, 200, null, old?.ModemId);
    }

    private void Log(Guid projectId, ulong? deviceId, string type, string message) =>
        _events.Add(new(projectId, deviceId, new(message, DateTimeOffset.UtcNow, "Info", type)));

    public List<HistoryStatus> History(string accountId, string? routerId, HistoryFilter f)
    {
        var ids = f.DeviceIDs ?? [];
        var project = Guid.TryParse(f.ProjectId, out var pid) ? Find(accountId, pid)
            : Projects.Values.FirstOrDefault(p => p.AccountId == accountId
                && (ulong.TryParse(routerId, out var r) ? p.ModemId == r : p.ProjectSchedule?.Devices?.Any(d => ids.Contains(d.DeviceId)) == true));
        return _events.AsEnumerable().Reverse()
            .Where(e => e.ProjectId == project?.Id && (e.DeviceId is null || ids.Length == 0 || ids.Contains(e.DeviceId.Value)))
            .Skip(f.Page * f.Row).Take(f.Row).Select(e => e.Status).ToList();
    }

    public StatusReport Report(string routerId, string? accountId)
    {
        lock (this)
        {
            var project = ulong.TryParse(routerId, out var m) ? Projects.Values.FirstOrDefault(p => p.ModemId == m && p.AccountId == accountId) : null;
            if (project is null) return new(false, DateTime.UtcNow, []);
            var schedule = project.ProjectSchedule;
            var modem = Modems[m];
            var states = (schedule?.Devices ?? []).Select(d => new DeviceStatus(d.DeviceId, (byte)(IsOpen(schedule!, d) ? 0x02 : 0x01),
                Devices[d.DeviceId].Battery, Devices[d.DeviceId].Signal, d.DataVersion, 0, null));
            return new(true, DateTime.UtcNow,
                [new DeviceStatus(m, 1, modem.Battery, modem.Signal, schedule?.ScheduleVersion ?? 0, 0, "1.0"), .. states]);
        }
    }

    // A valve is open when an enabled timeslot covers now; day i of the time line starts i days after OriginTime.
    private static bool IsOpen(ProjectScheduleDto schedule, DeviceScheduleDto device)
    {
        long line = schedule.TimeLine > 0 ? schedule.TimeLine : 604800, origin = schedule.OriginTime != 0 ? schedule.OriginTime : 1714867200;
        long Mod(long x) => (x % line + line) % line;
        var now = Mod(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - origin);
        return (device.Schedule ?? []).Any(t => t.Enabled && Enumerable.Range(0, 7).Any(i =>
            (t.Days >> i & 1) == 1 && Mod(now - i * TimeSpan.SecondsPerDay - (long)t.StartTime.TotalSeconds) < t.Duration.TotalSeconds));
    }
}
