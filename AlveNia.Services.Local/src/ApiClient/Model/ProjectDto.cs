/*
 * Plain data shapes for the project API. A project holds an optional schedule, the schedule holds
 * device schedules, and each device schedule holds a list of timeslots. DeviceInfoDto stands apart
 * and maps to a Device.
 */
namespace AlveNia.Services.ApiClient.Model;

public class ProjectDto
{
    public Guid Id { get; set; }
    public string AccountId { get; set; }
    public string UserId { get; set; }
    public string Name { get; set; }
    public int Size { get; set; }
    public string Location { get; set; }
    public string Planting { get; set; }
    /// <summary>
    /// A null ModemId makes ObjectMapper.ToProject set Modem to null.
    /// </summary>
    public ulong? ModemId { get; set; }
    public bool IsStandBy { get; set; }
    public TimeSpan StandByStart { get; set; }
    public TimeSpan StandByDuration { get; set; }
    public ProjectScheduleDto ProjectSchedule { get; set; }
}

public class ProjectScheduleDto
{
    public ushort ScheduleVersion { get; set; }
    public long TimeLine { get; set; }
    public long OriginTime { get; set; }
    /// <summary>
    /// ToProject reads a null list as no devices.
    /// </summary>
    public List<DeviceScheduleDto> Devices { get; set; }
}

public class DeviceScheduleDto
{
    public ulong DeviceId { get; set; }
    public string DeviceName { get; set; }
    public string DeviceType { get; set; }
    public ushort DeviceVersion { get; set; }
    public ushort DataVersion { get; set; }
    public uint SleepDuration { get; set; }
    public uint IdleTime { get; set; }
    /// <summary>
    /// Null means the device has no upstream device id.
    /// </summary>
    public ulong? UpstreamDeviceId { get; set; }
    public uint ResumeDelay { get; set; }
    public bool IsFertilizer { get; set; }
    public bool IsRepeater { get; set; }
    public bool IsAutomatic { get; set; }
    public List<TimeslotDto> Schedule { get; set; }
}

public class TimeslotDto
{
    public TimeSpan StartTime { get; set; }
    public TimeSpan Duration { get; set; }
    public bool Enabled { get; set; }
    public bool IsFertilizer { get; set; }
    /// <summary>
    /// ObjectMapper passes this byte through without interpreting it.
    /// </summary>
    public byte Days { get; set; }
}

public class DeviceInfoDto
{
    public ulong Mac { get; set; }
    public string Type { get; set; }
}
