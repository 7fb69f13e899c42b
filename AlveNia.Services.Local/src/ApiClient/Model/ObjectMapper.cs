/*
 * Extension methods convert between the API's DTOs and the core model types, copying each field by
 * hand. ToProject and ToUpdatedProjectDto mirror each other across the project, its schedule, its
 * devices and their timeslots. ToNewProjectDto reuses the update mapping and clears only the id.
 * The two directions treat null lists differently: inbound nulls become empty collections, while
 * outbound nulls stay null.
 */
using System.Collections.ObjectModel;
using AlveNia.Core.Model.DeviceManagement;
using AlveNia.Core.Model.Schedule;

namespace AlveNia.Services.ApiClient.Model;

public static class ObjectMapper
{
    /// <summary>
    /// Only MAC and Type are set, and every other Device member keeps its default.
    /// </summary>
    public static Device ToDevice(this DeviceInfoDto dto) => new() { MAC = dto.Mac, Type = dto.Type };

    /// <summary>
    /// A ModemId value yields a Modem whose ModemReference is the same id cast to long, so ids
    /// above long.MaxValue wrap to negative values in an unchecked context. Without a ModemId,
    /// Modem is null. A missing schedule stays null, but null Devices or Schedule lists become
    /// empty, and timeslots go into an ObservableCollection.
    /// </summary>
    public static Project ToProject(this ProjectDto dto) => new()
    {
        Id = dto.Id,
        AccountId = dto.AccountId,
        UserId = dto.UserId,
        Name = dto.Name,
        Size = dto.Size,
        Location = dto.Location,
        Planting = dto.Planting,
        ModemId = dto.ModemId,
        Modem = dto.ModemId is { } modemId ? new Modem { ModemId = modemId, ModemReference = (long)modemId } : null,
        IsStandBy = dto.IsStandBy,
        StandByStart = dto.StandByStart,
        StandByDuration = dto.StandByDuration,
        ProjectSchedule = dto.ProjectSchedule is not { } schedule ? null : new ProjectSchedule
        {
            ScheduleVersion = schedule.ScheduleVersion,
            TimeLine = schedule.TimeLine,
            OriginTime = schedule.OriginTime,
            Devices = (schedule.Devices ?? []).Select(device => new DeviceSchedule
            {
                DeviceId = device.DeviceId,
                DeviceName = device.DeviceName,
                DeviceType = device.DeviceType,
                DeviceVersion = device.DeviceVersion,
                DataVersion = device.DataVersion,
                SleepDuration = device.SleepDuration,
                IdleTime = device.IdleTime,
                UpstreamDeviceId = device.UpstreamDeviceId,
                ResumeDelay = device.ResumeDelay,
                IsFertilizer = device.IsFertilizer,
                IsRepeater = device.IsRepeater,
                IsAutomatic = device.IsAutomatic,
                Schedule = new ObservableCollection<Timeslot>((device.Schedule ?? []).Select(timeslot => new Timeslot
                {
                    StartTime = timeslot.StartTime,
                    Duration = timeslot.Duration,
                    Enabled = timeslot.Enabled,
                    IsFertilizer = timeslot.IsFertilizer,
                    Days = timeslot.Days
                }))
            }).ToList()
        }
    };

    /// <summary>
    /// The server gives a new project its id.
    /// </summary>
    public static ProjectDto ToNewProjectDto(this Project project)
    {
        // Building on the update mapping keeps new and updated projects in step whenever a field
        // is added.
        var dto = project.ToUpdatedProjectDto();
        dto.Id = Guid.Empty;
        return dto;
    }

    /// <summary>
    /// ModemId falls back to the Modem's reference cast back to ulong, and it is null only when
    /// both are absent; ModemId 5 round-trips as Modem 5 and back to 5. Unlike ToProject, null
    /// Devices or Schedule lists stay null here. Days is copied as a byte, unchanged.
    /// </summary>
    public static ProjectDto ToUpdatedProjectDto(this Project project) => new()
    {
        Id = project.Id,
        AccountId = project.AccountId,
        UserId = project.UserId,
        Name = project.Name,
        Size = project.Size,
        Location = project.Location,
        Planting = project.Planting,
        ModemId = project.ModemId ?? (ulong?)project.Modem?.ModemReference,
        IsStandBy = project.IsStandBy,
        StandByStart = project.StandByStart,
        StandByDuration = project.StandByDuration,
        ProjectSchedule = project.ProjectSchedule is not { } schedule ? null : new ProjectScheduleDto
        {
            ScheduleVersion = schedule.ScheduleVersion,
            TimeLine = schedule.TimeLine,
            OriginTime = schedule.OriginTime,
            Devices = schedule.Devices?.Select(device => new DeviceScheduleDto
            {
                DeviceId = device.DeviceId,
                DeviceName = device.DeviceName,
                DeviceType = device.DeviceType,
                DeviceVersion = device.DeviceVersion,
                DataVersion = device.DataVersion,
                SleepDuration = device.SleepDuration,
                IdleTime = device.IdleTime,
                UpstreamDeviceId = device.UpstreamDeviceId,
                ResumeDelay = device.ResumeDelay,
                IsFertilizer = device.IsFertilizer,
                IsRepeater = device.IsRepeater,
                IsAutomatic = device.IsAutomatic,
                Schedule = device.Schedule?.Select(timeslot => new TimeslotDto
                {
                    StartTime = timeslot.StartTime,
                    Duration = timeslot.Duration,
                    Enabled = timeslot.Enabled,
                    IsFertilizer = timeslot.IsFertilizer,
                    Days = timeslot.Days
                }).ToList()
            }).ToList()
        }
    };
}
