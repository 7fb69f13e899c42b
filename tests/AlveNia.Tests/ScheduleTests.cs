/*
 * Tests a device's schedule page and the history page. Each test drives one phone through sign-up,
 * modem and device pairing and timeslot editing, then reads both the screen dump and the schedule
 * stored on the server. OpenDeviceSchedule must run first in each test: it sets _number and leaves
 * the phone on the valve's schedule page. Free picks catalogue hardware that the server still
 * allows this account to take. DisposeAsync deletes the account's projects afterwards, so the
 * modem and device are free again.
 */
using AlveNia.Core.Model.Persistance;
using AlveNia.Core.Model.Schedule;
using AlveNia.Mobile.Views;
using CommunityToolkit.Maui.Views;
using Host;
using Microsoft.Extensions.DependencyInjection;

namespace AlveNia.Tests;

/// <summary>
/// A device's schedule page and the event history, driven through the screens.
/// </summary>
[Collection(BackendCollection.Name)]
public class ScheduleTests(BackendFixture backend) : IAsyncLifetime, IClassFixture<BackendFixture>
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own phone.
    /// </summary>
    private readonly Phone _phone = TestPhone.Start();
    /// <summary>
    /// Null until OpenDeviceSchedule signs up; DisposeAsync skips the cleanup in that case.
    /// </summary>
    private string _number;

    private IStateService State => _phone.MauiApp.Services.GetRequiredService<IStateService>();

    public Task InitializeAsync() => Task.CompletedTask;

    // Deletes the project, which frees its modem and device for the other tests.
    public async Task DisposeAsync()
    {
        if (_number != null)
        {
            foreach (var project in await State.LoadProjects(_number))
            {
                await State.DeleteProject(_number, project.Id);
            }
        }
        // The phone is disposed even when no project was made.
        _phone.Dispose();
    }

    private string Run(params string[] commands)
    {
        // Returns only the screen after the last command; with no commands it returns an empty
        // string.
        var screen = "";
        foreach (var command in commands)
        {
            screen = _phone.Run(command);
        }
        return screen;
    }

    /// <summary>
    /// Signs up, creates a project for a modem and adds a valve: ends on the valve's schedule page.
    /// </summary>
    private async Task OpenDeviceSchedule()
    {
        _number = _phone.SignUp(backend);
        // The first free modem id is scanned in and paired, which opens the new project's
        // settings.
        Run("tap Scan QR code", $"scan {await Free(id => State.GetModem(id), 20000001, 20000002, 20000003)}", "tap Pair modem");
        _phone.WaitFor<ProjectSettingsPage>();
        // The save button shows once a field other than the name has changed.
        Run("type projectName Garden", "type Location Nice", "tap Add project");
        _phone.WaitFor<ProjectDevicesView>();
        Run("tap Add device", $"scan {await Free(id => State.GetDevice(id), 30000001, 30000003, 30000005)}", "tap Pair device");
        _phone.WaitFor<DeviceSettingsView>();
        // Apply keeps the default device settings and moves on to the schedule page.
        Run("tap Apply");
        _phone.WaitFor<DeviceScheduleView>();
    }

    // The catalogue is small and the other tests' projects may hold some of it: takes what is free.
    private static async Task<ulong> Free(Func<ulong, Task> assignable, params ulong[] ids)
    {
        foreach (var id in ids)
        {
            try
            {
                // Any exception from the lookup counts as taken or unknown, and the next id is
                // tried; the first id whose lookup completes is returned.
                await assignable(id);
                return id;
            }
            catch (Exception)
            {
            }
        }
        // Reached only when every id's lookup failed.
        throw new InvalidOperationException("no free hardware left in the catalogue");
    }

    /// <summary>
    /// The duration is picked in whole hours; the screen returned is the one after Save.
    /// </summary>
    private string AddTimeslot(string start, string hours) =>
        Run("tap Add", $"type StartTime {start}", $"pick HourPicker {hours}", "tap Save");

    private async Task<List<Timeslot>> StoredSchedule() =>
        Assert.Single(Assert.Single(await State.LoadProjects(_number)).ProjectSchedule.Devices).Schedule.ToList();

    private static void InOrder(string screen, params string[] texts)
    {
        // Finds each text's position in the dump. A -1 (missing) is ruled out next, and the
        // positions must already be ascending: for example, 10, 40, 25 sorts to 10, 25, 40 and
        // fails.
        var at = texts.Select(text => screen.IndexOf(text, StringComparison.Ordinal)).ToList();
        Assert.DoesNotContain(-1, at);
        Assert.Equal(at.Order(), at);
    }

    [Fact]
    public async Task A_timeslot_added_on_the_device_page_is_saved_with_the_project()
    {
        await OpenDeviceSchedule();

        var screen = AddTimeslot("6:00", "1");
        // A one-hour slot from 6:00 shows as item 1, ending at 07:00.
        InOrder(screen, "\"VAct", "- item 1", "\"06:00\"", "\"07:00\"", "\"1h");
        Run("check day1");
        // After the save is stored, Save turns disabled again; the wait gives the save time to
        // finish.
        Assert.Contains("Button \"Save\" (disabled)", Run("tap Save", "wait 1"));

        var stored = Assert.Single(await StoredSchedule());
        // Checking day1 changed the stored Days mask to 0b1111101.
        Assert.Equal((TimeSpan.FromHours(6), TimeSpan.FromHours(1), true, (byte)0b1111101),
            (stored.StartTime, stored.Duration, stored.Enabled, stored.Days));
        Run("tap Settings");
        _phone.WaitFor<DeviceSettingsView>();
    }

    [Fact]
    public async Task The_timeslot_popup_refuses_a_zero_duration_and_an_overlap_and_takes_a_slot_past_midnight()
    {
        await OpenDeviceSchedule();
        AddTimeslot("6:00", "2");

        Run("tap Add", "tap Save");
        // A new slot has zero duration until an hour is picked, and Save refuses it.
        Assert.Contains("should not be 0", Assert.Single(_phone.Alerts).Message);
        Run("answer ok", "type StartTime 7:00", "pick HourPicker 2", "tap Save");
        // 7:00 to 9:00 overlaps the existing 6:00 to 8:00, and so does a start at 6:00 with the
        // same two hours.
        Assert.Contains("inside each other", Assert.Single(_phone.Alerts).Message);
        Run("answer ok", "type StartTime 6:00", "tap Save");
        Assert.Contains("inside each other", Assert.Single(_phone.Alerts).Message);
        // A start between the 5-minute steps is rounded down, as the end is.
        Assert.Contains("TimePicker #StartTime 10:00", Run("answer ok", "type StartTime 10:03"));

        // A slot past midnight ends the next day; one that runs over it past midnight overlaps it.
        var screen = Run("type StartTime 23:00", "tap Save");
        Assert.Empty(_phone.Alerts);
        // 23:00 plus the two hours still picked ends at 01:00 and is listed as item 2.
        InOrder(screen, "- item 2", "\"23:00\"", "\"01:00\"");
        Run("tap Add", "type StartTime 22:00", "pick HourPicker 3", "tap Save");
        // 22:00 for three hours runs until 01:00, over the 23:00 slot.
        Assert.Contains("inside each other", Assert.Single(_phone.Alerts).Message);

        screen = Run("answer ok", "tap Cancel");
        // Cancel closes the popup without adding anything, so two slots remain.
        Assert.Empty(Popup.OpenPopups);
        Assert.Contains("CollectionView (2 items)", screen);
    }

    [Fact]
    public async Task A_deleted_timeslot_asks_before_leaving_unsaved_and_the_project_page_saves_it()
    {
        await OpenDeviceSchedule();
        AddTimeslot("6:00", "1");
        Run("tap Save", "wait 1");

        // Delete empties the list on this page only, so leaving asks about unsaved changes.
        Assert.Contains("CollectionView (0 items)", Run("tap Delete"));
        Assert.Contains("unsaved changes", Run("tap <-"));
        Run("tap No");
        _phone.Page<DeviceScheduleView>();
        // Yes leaves the page while the server still holds the slot; the project page's Save then
        // stores the empty schedule.
        Run("tap <-", "tap Yes");
        _phone.WaitFor<ProjectDevicesView>();
        Assert.Single(await StoredSchedule());

        Run("tap Save", "wait 1");
        Assert.Empty(await StoredSchedule());
    }

    [Fact]
    public async Task The_history_opens_from_the_device_adds_older_pages_above_and_goes_back()
    {
        await OpenDeviceSchedule();
        Run("tap Save", "wait 1", "tap <-");
        Assert.Contains("\"History\" is disabled", Run("tap History"));
        var project = Assert.Single(await State.LoadProjects(_number));
        // 35 renames produce more events than one page holds: the first page shows 30 items,
        // Garden 6 to Garden 35.
        for (var i = 1; i <= 35; i++)
        {
            project.Name = $"Garden {i}";
            await State.SaveProjectAsync(_number, project);
        }
        Run("tap VAct");
        _phone.WaitFor<DeviceScheduleView>();

        var screen = Run("tap History", "wait 1");
        _phone.Page<HistoryView>();
        Assert.Contains("CollectionView #CollectionView (30 items)", screen);
        Assert.DoesNotContain("Garden 5 saved", screen);
        InOrder(screen, "Garden 6 saved", "Garden 35 saved");

        // A pull loads the older events above the list, creation, modem assignment and Garden 1 to
        // 5, for 39 items in all; the next pull reports that there are no more.
        screen = Run("pull", "wait 1");
        InOrder(screen, "- item 1", "Project_Created", "Project Garden created", "Modem_Assigned", "Garden 5 saved", "Garden 6 saved", "Garden 35 saved");
        Assert.Contains("(39 items)", screen);
        Assert.DoesNotContain("No more events", screen);
        Assert.Contains("No more events", Run("pull", "wait 1"));

        Run("tap <-");
        _phone.WaitFor<DeviceScheduleView>();
    }
}
