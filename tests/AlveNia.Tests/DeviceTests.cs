/*
 * Tests a project's device list on a simulated phone against the backend: live status after
 * opening, switching projects, saving, adding devices by catalogue id, checking device settings,
 * and the swipe actions. NewProject signs up and creates a project with the fixed modem through
 * the screens, and keeps the phone and account in fields. SavedProject stores devices directly
 * through IStateService, then restarts the phone on the same data folder so the app loads them.
 * Until polls the current page's view model on the UI thread until a condition holds. Dispose
 * deletes the account's projects before disposing the phone.
 */
using AlveNia.Core.Model.Persistance;
using AlveNia.Core.Model.Schedule;
using AlveNia.Mobile.Model;
using AlveNia.Mobile.ViewModel;
using AlveNia.Mobile.Views;
using Host;
using Microsoft.Extensions.DependencyInjection;

namespace AlveNia.Tests;

/// <summary>
/// A project's devices with live status, saving, adding a device, its settings and its swipe items.
/// </summary>
[Collection(BackendCollection.Name)]
public class DeviceTests(BackendFixture backend) : IDisposable, IClassFixture<BackendFixture>
{
    /// <summary>
    /// Every test pairs this same modem, which works only because Dispose frees it again after each
    /// test.
    /// </summary>
    const string Modem = "20000002";
    /// <summary>
    /// Set by NewProject. While it is null, no phone was started and Dispose does nothing.
    /// </summary>
    Phone _phone;
    string _account;

    [Fact]
    public void Opening_a_project_shows_its_devices_with_live_status_from_the_hub()
    {
        // The timeslot starts at the current whole UTC hour and lasts two hours, so it covers now:
        // at 14:37 it runs from 14:00 to 16:00, and NextActiveTimeslot must be active.
        var now = DateTime.UtcNow.TimeOfDay;
        var phone = SavedProject(new DeviceSchedule
        {
            DeviceId = 30000001, DeviceName = "North", DeviceType = "VAct", DataVersion = 1, SleepDuration = 60,
            Schedule = [new Timeslot { StartTime = TimeSpan.FromHours(Math.Floor(now.TotalHours)), Duration = TimeSpan.FromHours(2), Days = 0x7F }]
        });
        // Waits until both the modem and the device report a connection. The values checked next
        // are what the app shows for this modem and device once they are connected.
        var view = Until(phone, vm => vm.Project.State.IsConnected && vm.DevicesList[0].Device.State.IsConnected);
        Assert.Contains("Label \"North\"", phone.Run("show"));
        Assert.Equal((true, (byte?)70, (byte?)40, UpdateStatuses.Synced), PhonePlatform.Ui.Invoke(() =>
            (view.Project.State.ServerState == true, view.Project.State.BatteryLevel, view.Project.State.SignalQuality, view.Project.State.UpdateStatus)));
        var state = PhonePlatform.Ui.Invoke(() => view.DevicesList.Single().Device.State);
        Assert.Equal(((byte?)90, (byte?)75, ActuatorPositions.Running, UpdateStatuses.Synced),
            PhonePlatform.Ui.Invoke(() => (state.BatteryLevel, state.SignalQuality, state.ActuatorPosition, state.UpdateStatus)));
        Assert.True(PhonePlatform.Ui.Invoke(() => view.DevicesList[0].Device.NextActiveTimeslot!.IsActive));
    }

    [Fact]
    public void Opening_another_project_replaces_the_devices_and_one_without_modem_takes_no_device()
    {
        var phone = NewProject();
        var first = Until(phone, vm => vm.Project.State.IsConnected);
        // Creates a second project without scanning a modem, then returns to the home list.
        foreach (var command in new[] { "tap <-", "tap Add project", "type projectName Second", "type size 5", "tap Add project", "wait 1", "tap <-" })
            phone.Run(command);
        // The Devices button of the project named Second, whichever row it has.
        PhonePlatform.Ui.Invoke(() =>
        {
            // Runs the command directly with the item found by name, so the test does not depend
            // on the row order.
            var home = (HomePageViewModel)phone.Page<HomePage>().BindingContext;
            home.GoToDeviceListViewCommand.Execute(home.Projects.Single(item => item.Project.Name == "Second"));
        });
        var second = Until(phone, vm => vm.Project.Name == "Second");
        // Opening the second project gives a new view model that is not connected, because it has
        // no modem; adding a device to it is refused with "Invalid modem.".
        Assert.NotSame(first, second);
        Assert.Equal(("Second", false), PhonePlatform.Ui.Invoke(() => (second.Project.Name, second.Project.State.IsConnected)));

        Assert.Contains("Invalid modem.", AddDevice(phone, "30000001"));
    }

    [Fact]
    public void Save_stores_the_devices_and_shows_the_servers_error()
    {
        var phone = NewProject();
        AddDevice(phone, "30000003");
        phone.Run("tap Apply");
        var view = Leave(phone);
        // Applying an added device marks it Modified and makes the project savable. Save then
        // stores it with the default name "VAct 1" and returns to Synced.
        Assert.Equal((true, UpdateStatuses.Modified), PhonePlatform.Ui.Invoke(() => (view.Project.CanSave, view.DevicesList.Single().Device.State.UpdateStatus)));

        phone.Run("tap Save");
        Assert.Equal(("VAct 1", "VAct"), Stored(30000003, d => (d.DeviceName, d.DeviceType)));
        Until(phone, vm => vm.Project.State.UpdateStatus == UpdateStatuses.Synced && !vm.Project.CanSave);

        // Deleting the project behind the app makes the next save fail with the server's "Project
        // not found.".
        Services.DeleteProject(_account, PhonePlatform.Ui.Invoke(() => view.Project.Id)).Wait();
        AddDevice(phone, "30000005");
        phone.Run("tap Apply");
        Leave(phone);
        Assert.Contains("Project not found.", phone.Run("tap Save"));
    }

    [Fact]
    public void Add_device_takes_a_catalogue_id_once()
    {
        var phone = NewProject();
        phone.Run("tap Add device");
        // A three-digit id keeps the button disabled, and an unknown id gets "Device not found.".
        // A scanned id is taken, and Apply opens its schedule.
        Assert.Contains("Button #deviceButton \"Pair device\" (disabled)", phone.Run("type deviceEntry 123"));
        phone.Run("type deviceEntry 39999999");
        Assert.Contains("Device not found.", phone.Run("tap deviceButton"));
        phone.Run("answer OK");
        phone.Run("scan 30000001");
        Assert.Contains("Label \"30000001\"", phone.Run("tap deviceButton"));
        Assert.Contains("Label \"VAct 1\"", phone.Run("tap Apply"));
        phone.Page<DeviceScheduleView>();

        Leave(phone);
        // Takes the Cable swipe item, applies, and leaves again; the list still has one item, and
        // pairing the same id a second time is refused.
        phone.Run("tap Cable");
        phone.Run("tap Apply");
        Leave(phone);
        Assert.Contains("(1 items)", phone.Run("show"));
        Assert.Contains("This device is already paired.", AddDevice(phone, "30000001"));
    }

    [Fact]
    public void Device_settings_are_checked_applied_and_saved()
    {
        var phone = NewProject();
        AddDevice(phone, "30000002");
        // The first device becomes Pump, an automatic pump with a 10-minute resume delay that is
        // also a repeater. This is stored as ResumeDelay 600, in seconds.
        foreach (var command in new[] { "type DeviceNameEntry Pump", "check Automatic pump", "tap 10 min", "check Repeater", "tap Apply" })
            phone.Run(command);
        Leave(phone);
        AddDevice(phone, "30000001");
        // A two-letter name and a name already used are both rejected, and Apply stays disabled.
        Assert.Contains("The name must be at least 3 characters long.", phone.Run("type DeviceNameEntry ab"));
        Assert.Contains("disabled", phone.Run("tap Apply"));
        Assert.Contains("Another device already has this name.", phone.Run("type DeviceNameEntry Pump"));
        phone.Run("type DeviceNameEntry North");
        phone.Run("check Used for fertilizer");
        Assert.Contains("A fertilizer device must be linked to a pump.", phone.Run("tap Apply"));
        // Linking North to Pump and picking 3 min stores UpstreamDeviceId 30000002 and
        // SleepDuration 180.
        foreach (var command in new[] { "answer OK", "pick PumpPicker Pump", "pick Sleep 3 min", "tap Apply" })
            phone.Run(command);
        Leave(phone);
        phone.Run("tap Save");

        Assert.Equal((true, 600u, true), Stored(30000002, d => (d.IsAutomatic, d.ResumeDelay, d.IsRepeater)));
        Assert.Equal(("North", (ulong?)30000002, 180u, true), Stored(30000001, d => (d.DeviceName, d.UpstreamDeviceId, d.SleepDuration, d.IsFertilizer)));
    }

    [Fact]
    public void Device_settings_confirm_unlinking_leaving_and_deleting()
    {
        var phone = SavedProject(
            new DeviceSchedule { DeviceId = 30000002, DeviceName = "Pump", DeviceType = "VContact", IsAutomatic = true },
            new DeviceSchedule { DeviceId = 30000001, DeviceName = "North", DeviceType = "VAct", SleepDuration = 60, UpstreamDeviceId = 30000002, IsFertilizer = true, IsAutomatic = true,
                Schedule = [new Timeslot { StartTime = TimeSpan.FromHours(6), Duration = TimeSpan.FromHours(1), Days = 1, IsFertilizer = true }] });
        var view = Until(phone, vm => vm.DevicesList.Count == 2);
        // The device object itself is kept, so later checks read the changes made to it in place.
        var north = PhonePlatform.Ui.Invoke(() => view.Project.Devices[1]);
        AddDevice(phone, "30000003");
        // The fertilizer option offers Pump as the pump to link, but a second fertilizer device in
        // the project is refused.
        Assert.Contains("{Pump}", phone.Run("check Used for fertilizer"));
        phone.Run("pick PumpPicker Pump");
        Assert.Contains("Only one device per project can be used for fertilizer.", phone.Run("tap Apply"));
        phone.Run("answer OK");
        phone.Run("tap <-");
        Leave(phone);

        // Turning off Pump's automatic mode and North's fertilizer use, and confirming each time,
        // leaves North with no upstream link and no timeslots.
        foreach (var command in new[] { "tap Pump", "tap Settings", "check Automatic pump", "tap Apply", "tap Yes", "tap <-", "tap Yes", "tap North", "tap Settings", "check Used for fertilizer", "tap Apply", "tap Yes" })
            phone.Run(command);
        Assert.Equal(((ulong?)null, 0), PhonePlatform.Ui.Invoke(() => (north.UpstreamDeviceId, north.Schedule.Count)));

        phone.Run("tap Settings");
        phone.Run("type DeviceNameEntry South");
        // Changing the name and going back asks to discard, and Yes keeps the old name.
        Assert.Contains("Discard your changes to this device?", phone.Run("tap <-"));
        phone.Run("tap Yes");
        Assert.Equal("North", PhonePlatform.Ui.Invoke(() => north.Name));

        phone.Run("tap Settings");
        Assert.Contains("Delete this device?", phone.Run("tap Delete"));
        phone.Run("tap Yes");
        Assert.DoesNotContain("North", phone.Run("show"));
        phone.Page<ProjectDevicesView>();
    }

    [Fact]
    public void Swipe_items_identify_the_device_and_open_its_connection_settings()
    {
        var phone = SavedProject(new DeviceSchedule { DeviceId = 30000005, DeviceName = "East", DeviceType = "VAct", SleepDuration = 60 });
        Until(phone, vm => vm.DevicesList.Count == 1);
        // The Identify alert shows the device's name, type and id.
        var alert = phone.Run("tap Identify");
        Assert.All(new[] { "East", "VAct", "30000005" }, text => Assert.Contains(text, alert));
        phone.Run("answer OK");
        Assert.Contains("Switch #LinkPumpSwitch", phone.Run("tap Cable"));
        phone.Page<DeviceSettingsView>();
    }

    /// <summary>
    /// Signs up and creates a project with the modem through the screens; the phone then shows its devices.
    /// </summary>
    Phone NewProject(string data = null)
    {
        _phone = TestPhone.Start(data);
        _account = _phone.SignUp(backend);
        foreach (var command in new[] { "tap Scan QR code", $"scan {Modem}", "tap modemButton", "wait 1", "type projectName Field", "type size 10", "tap Add project" })
            _phone.Run(command);
        _phone.WaitFor<ProjectDevicesView>();
        return _phone;
    }

    /// <summary>
    /// A project with the modem whose devices another phone of the account saved, as the app shows it once restarted.
    /// </summary>
    Phone SavedProject(params DeviceSchedule[] devices)
    {
        var data = TestPhone.NewDataFolder();
        NewProject(data);
        // Saves the devices through the app's own IStateService, as another phone of the account
        // would, increasing ScheduleVersion along with them.
        var project = Services.LoadProjects(_account).Result.Single();
        project.ProjectSchedule.ScheduleVersion++;
        project.ProjectSchedule.Devices.AddRange(devices);
        Services.SaveProjectAsync(_account, project).Wait();
        _phone.Dispose();
        // Restarting on the same data folder makes the app load the saved devices and open on the
        // project's devices.
        _phone = TestPhone.Start(data);
        _phone.WaitFor<ProjectDevicesView>();
        return _phone;
    }

    /// <summary>
    /// From the project's devices through the scan page; returns the screen after the take button.
    /// </summary>
    static string AddDevice(Phone phone, string id)
    {
        phone.Run("tap Add device");
        phone.Run($"type deviceEntry {id}");
        // Returns the screen after the tap, so callers can check for an error or go on to the
        // device's settings.
        return phone.Run("tap deviceButton");
    }

    /// <summary>
    /// Back from the device's schedule to the project's devices, leaving the schedule unsaved.
    /// </summary>
    static ProjectDevicesViewModel Leave(Phone phone)
    {
        phone.Run("tap <-");
        // Yes confirms leaving the schedule unsaved.
        phone.Run("tap Yes");
        return PhonePlatform.Ui.Invoke(() => (ProjectDevicesViewModel)phone.Page<ProjectDevicesView>().BindingContext);
    }

    static ProjectDevicesViewModel Until(Phone phone, Func<ProjectDevicesViewModel, bool> done)
    {
        // Polls about ten seconds: 100 tries 100 ms apart, each checked on the UI thread. On
        // timeout it throws, with the current screen as the message.
        for (var tries = 0; tries < 100; tries++)
        {
            if (PhonePlatform.Ui.Invoke(() => phone.CurrentPage?.BindingContext is ProjectDevicesViewModel vm && done(vm) ? vm : null) is { } view)
                return view;
            Thread.Sleep(100);
        }
        throw new TimeoutException(phone.Run("show"));
    }

    /// <summary>
    /// Resolves from the current _phone, so after SavedProject restarts the phone, the new phone's
    /// services are used.
    /// </summary>
    IStateService Services => _phone.MauiApp.Services.GetRequiredService<IStateService>();

    /// <summary>
    /// Reads the server's copy of the device. It throws unless the account has exactly one project
    /// containing exactly one device with that id.
    /// </summary>
    T Stored<T>(ulong device, Func<DeviceSchedule, T> read) =>
        read(Services.LoadProjects(_account).Result.Single().ProjectSchedule.Devices.Single(d => d.DeviceId == device));

    /// <summary>
    /// Frees the modem and devices of the test's projects, which the backend lets only one project have.
    /// </summary>
    public void Dispose()
    {
        if (_phone == null) return;
        try
        {
            // The finally block disposes the phone even if loading or deleting the projects fails.
            foreach (var project in Services.LoadProjects(_account).Result)
                Services.DeleteProject(_account, project.Id).Wait();
        }
        finally { _phone.Dispose(); }
    }
}
