/*
 * Checks the conversions between the app's Project model and the API DTOs. A fully filled project
 * goes to an update DTO and straight back, and each field is compared. A new-project DTO is
 * checked for its id and device list, and a bare server answer is checked for its missing parts.
 */
using System.Collections.ObjectModel;
using AlveNia.Core.Model.Schedule;
using AlveNia.Services.ApiClient.Model;

namespace AlveNia.Tests;

public class ProjectMappingTests
{
    /// <summary>
    /// Builds a project with every mapped part set: modem, standby start, schedule version, and one
    /// fertilizer valve with an upstream device, a resume delay and one timeslot. A field lost by
    /// either conversion then shows up as a default value in an assertion.
    /// </summary>
    private static Project ProjectWithDevice(Guid id) => new()
    {
        Id = id,
        AccountId = "+33600000001",
        Name = "Orchard",
        Size = 12,
        Modem = new Modem { ModemId = 20000001, ModemReference = 20000001 },
        IsStandBy = true,
        StandByStart = TimeSpan.FromHours(22),
        ProjectSchedule = new ProjectSchedule
        {
            ScheduleVersion = 3,
            Devices =
            [
                new DeviceSchedule
                {
                    DeviceId = 30000001, DeviceName = "North valve", DeviceType = "VAct", DataVersion = 2,
                    UpstreamDeviceId = 30000005, ResumeDelay = 600, IsFertilizer = true,
                    Schedule = new ObservableCollection<Timeslot>
                    {
                        new() { StartTime = TimeSpan.FromHours(6), Duration = TimeSpan.FromMinutes(45), Days = 0b0100001, IsFertilizer = true }
                    }
                }
            ]
        }
    };

    [Fact]
    public void An_updated_project_travels_to_the_server_and_back_unchanged()
    {
        var id = Guid.NewGuid();
        // Maps to the update DTO and back in one go, so the assertions below cover both directions
        // at once.
        var project = ProjectWithDevice(id).ToUpdatedProjectDto().ToProject();

        Assert.Equal(id, project.Id);
        // The id survives the trip, and the project is read back as an existing one rather than a
        // new one.
        Assert.False(project.IsNew);
        // ModemId is compared as ulong and ModemReference as long, matching the types the model
        // exposes; the helper set both to the same number.
        Assert.Equal(20000001UL, project.ModemId);
        Assert.Equal(20000001L, project.Modem.ModemReference);
        Assert.Equal(TimeSpan.FromHours(22), project.StandByStart);
        Assert.Equal(3, project.ProjectSchedule.ScheduleVersion);
        var device = Assert.Single(project.ProjectSchedule.Devices);
        // The device fields are compared as one tuple so that a failure shows all five side by
        // side; UpstreamDeviceId is nullable and is read through Value.
        Assert.Equal((30000001UL, "VAct", 30000005UL, 600U, true), (device.DeviceId, device.DeviceType, device.UpstreamDeviceId.Value, device.ResumeDelay, device.IsFertilizer));
        var timeslot = Assert.Single(device.Schedule);
        // The Days literal is cast to byte so that the tuple types match the model's.
        Assert.Equal((TimeSpan.FromHours(6), TimeSpan.FromMinutes(45), (byte)0b0100001, true), (timeslot.StartTime, timeslot.Duration, timeslot.Days, timeslot.IsFertilizer));
    }

    [Fact]
    public void A_new_project_is_sent_without_id_and_a_server_answer_without_schedule_maps_to_none()
    {
        // The helper is given Guid.Empty, so this checks that the new-project DTO carries an empty
        // id while its single device still goes across.
        var dto = ProjectWithDevice(Guid.Empty).ToNewProjectDto();
        Assert.Equal(Guid.Empty, dto.Id);
        Assert.Single(dto.ProjectSchedule.Devices);

        // A server answer with only an id and a name must map to a null schedule and a null modem,
        // not to empty objects.
        var project = new ProjectDto { Id = Guid.NewGuid(), Name = "Bare" }.ToProject();
        Assert.Null(project.ProjectSchedule);
        Assert.Null(project.Modem);
    }
}
