/*
 * Drives the app through its screens against the backend fixture to test the project list, adding,
 * editing and deleting projects, and pairing modems. Each test signs up a fresh account and seeds
 * projects directly through IStateService. It then runs text commands on the phone and checks the
 * screen dumps they return. Helpers block on the async service calls, read the home page's view
 * models on the UI thread, and poll until loading ends. Tests that pair catalogue modems delete
 * their projects in a finally block, so that the modems are free again for the other tests of the
 * collection.
 */
using AlveNia.Core.Model.Persistance;
using AlveNia.Core.Model.Schedule;
using AlveNia.Mobile.ViewModel;
using AlveNia.Mobile.Views;
using Host;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace AlveNia.Tests;

/// <summary>
/// The project list, adding, editing and deleting a project, and its modem, driven through the screens.
/// </summary>
[Collection(BackendCollection.Name)]
public class ProjectTests(BackendFixture backend) : IClassFixture<BackendFixture>
{
    /// <summary>
    /// Phone number of the signed-up account. SignedIn sets it, and every state-service call in
    /// this class uses it.
    /// </summary>
    private string _account;
    /// <summary>
    /// Projects seeded through Save, in order. Delete looks their ids up here by name.
    /// </summary>
    private readonly List<Project> _projects = [];

    private static IStateService State(Phone phone) => phone.MauiApp.Services.GetRequiredService<IStateService>();
    /// <summary>
    /// Runs the async call on the thread pool and blocks until it ends, so its continuations never
    /// need the blocked test thread.
    /// </summary>
    private static T Wait<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();
    /// <summary>
    /// Reads the server's list, not the screen. It returns null when no project has that name,
    /// which the delete test relies on.
    /// </summary>
    private Project Stored(Phone phone, string name) => Wait(() => State(phone).LoadProjects(_account)).SingleOrDefault(p => p.Name == name);
    /// <summary>
    /// Works only for projects seeded through Save: Single throws if the name is absent or repeated
    /// in _projects. The lambda returns 0 only so that it fits Wait's Func&lt;Task&lt;T&gt;&gt;.
    /// </summary>
    private void Delete(Phone phone, string name) => Wait(async () => { await State(phone).DeleteProject(_account, _projects.Single(p => p.Name == name).Id); return 0; });
    /// <summary>
    /// The home view's collection is read on the UI thread. The index is the on-screen order, which
    /// the tests read instead of assuming which project comes first.
    /// </summary>
    private static ProjectViewModel Listed(Phone phone, int index) => PhonePlatform.Ui.Invoke(() => phone.MauiApp.Services.GetRequiredService<ApplicationService>().HomeView.Projects[index].Project);

    // Frees the modems of the account's projects for other tests.
    private void DeleteAll(Phone phone) => Wait(async () =>
    {
        // Loads the list first and then deletes each project, so projects made through the screens
        // are removed too, not only those in _projects.
        foreach (var project in await State(phone).LoadProjects(_account)) await State(phone).DeleteProject(_account, project.Id);
        return 0;
    });

    /// <summary>
    /// Each call signs up a new account and overwrites _account. A given data folder lets a later
    /// TestPhone.Start in that folder reuse this sign-in.
    /// </summary>
    private Phone SignedIn(string data = null)
    {
        var phone = TestPhone.Start(data);
        _account = phone.SignUp(backend);
        return phone;
    }

    private static string GoHome(Phone phone) => Loaded(phone, "tap \"Go to home page\"");

    // Runs a command that loads the project list: the first load can outlast the host's idle wait.
    private static string Loaded(Phone phone, string command)
    {
        var screen = phone.Run(command);
        // Polls at most 50 times, 0.1 s apart (about 5 s), while the Loading label stays. It
        // returns the last screen either way, so a screen that is still loading fails the caller's
        // assertion.
        for (var tries = 0; tries < 50 && screen.Contains("Label \"Loading...\""); tries++) screen = phone.Run("wait 0.1");
        return screen;
    }

    // Saves a project on the server, as another phone of the account would.
    private void Save(Phone phone, string name, ulong? modem = null, ulong? device = null) => _projects.Add(Wait(async () =>
    {
        // The first save creates the project. The modem and device are then set on the returned
        // copy, which carries the id and a ProjectSchedule whose device list can be added to.
        var saved = await State(phone).SaveProjectAsync(_account, new Project { Name = name, Size = 12, Location = "Nice", Planting = "Olives" });
        saved.ModemId = modem;
        if (device is { } id) saved.ProjectSchedule.Devices.Add(new DeviceSchedule { DeviceId = id, DeviceType = "VAct", DeviceName = "Valve" });
        // A second save happens only when a modem or a device was given; either way, the project
        // as the server returned it is recorded in _projects.
        return modem is null && device is null ? saved : await State(phone).SaveProjectAsync(_account, saved);
    }));

    // Catalogue modems that no project uses yet.
    private static ulong[] FreeModems(Phone phone) => new ulong[] { 20000001, 20000002, 20000003 }
        .Where(modem => Wait(async () => { try { await State(phone).GetModem(modem); return true; } catch { return false; } })).ToArray();

    [Fact]
    public void The_list_shows_the_projects_and_opens_the_only_one_or_the_favourite()
    {
        // All three phones below start in this folder, so the later ones open already signed in to
        // the same account.
        var data = TestPhone.NewDataFolder();
        using (var phone = SignedIn(data))
        {
            // The new account has no project yet, so home only offers to add one; Orchard is then
            // saved directly on the server.
            Assert.Contains("Button \"Add project\"", GoHome(phone));
            Save(phone, "Orchard");
        }
        using (var phone = TestPhone.Start(data))
        {
            // With a single project, the restart opens straight on its devices page, and back
            // leads to the list.
            phone.WaitFor<ProjectDevicesView>();
            var list = phone.Run("back");
            foreach (var text in new[] { "Orchard", _projects[0].Id.ToString(), "Nice", "12", "Olives" })
            {
                Assert.Contains($"Label \"{text}\"", list);
            }
            // The list also shows a date and time ending in a +00:00 offset.
            Assert.Matches(@"Label "".+ \+00:00""", list);
            var bee = Wait(() => State(phone).SaveProjectAsync(_account, new Project { Name = "Bee" }));
            // Bee becomes the favourite, so the next start opens it instead of Orchard.
            State(phone).SaveFavoriteProject(_account, bee.Id);
        }
        using (var phone = TestPhone.Start(data))
        {
            phone.WaitFor<ProjectDevicesView>();
            Assert.Contains("Label \"Bee\"", phone.Run("show"));
        }
    }

    [Fact]
    public void The_home_page_shows_no_internet_failure_slow_and_cancel_and_reloads()
    {
        using var phone = SignedIn();
        // The offline command cuts the connection before home loads, so the page shows the
        // no-internet message; Try again reloads once back online.
        phone.Run("offline");
        Assert.Contains("No internet connection", GoHome(phone));
        phone.Run("online");
        Assert.Contains("Button \"Add project\"", Loaded(phone, "tap \"Try again\""));

        var app = phone.MauiApp.Services.GetRequiredService<ApplicationService>();
        // The server refuses another account's projects.
        PhonePlatform.Ui.Invoke(() => { app.AccountId = "+330000000"; _ = app.HomeView.RefreshProjectsAsync(); });
        Assert.Contains("Your projects could not be loaded.", Loaded(phone, "show"));
        // Puts the test's account back so that Reload succeeds.
        app.AccountId = _account;
        Assert.Contains("Button \"Add project\"", Loaded(phone, "tap Reload"));

        // The stand-in answers at once, so the 5 s mark is set by hand while the load runs; Cancel (the button's
        // CancelOperation) is called before an answer can arrive and shows once this UI work is done.
        var slow = PhonePlatform.Ui.Invoke(() =>
        {
            _ = app.HomeView.RefreshProjectsAsync();
            app.HomeView.LoadingStatus = PageStatus.LoadingSlow;
            app.HomeView.CancelOperation();
            return phone.Show();
        });
        // The dump is taken inside the same UI call, so the page still shows the slow-loading
        // label and the Cancel button.
        Assert.Contains("Label \"Loading...\"", slow);
        Assert.Contains("Button \"Cancel\"", slow);
        // Once the UI is free the cancel message shows, and Reload brings the list back.
        Assert.Contains("Loading was canceled.", Loaded(phone, "show"));
        Assert.Contains("Button \"Add project\"", Loaded(phone, "tap Reload"));
    }

    [Fact]
    public void A_project_is_added_with_a_name_of_three_characters_or_more()
    {
        using var phone = SignedIn();
        GoHome(phone);
        phone.Run("tap \"Add project\"");
        // Reads the name border's brush colour on the UI thread each time it is called.
        var border = () => PhonePlatform.Ui.Invoke(() => ((SolidColorBrush)phone.Page<ProjectSettingsPage>().FindByName<Border>("projectNameBorder").Stroke).Color);
        // A two-character name keeps the add button disabled and turns the border red.
        Assert.Contains("Button \"Add project\" (disabled)", phone.Run("type projectName ab"));
        Assert.Equal(Colors.Red, border());
        // The standby switch has neither name nor label.
        foreach (var command in new[] { "type projectName Orchard", "type size 12", "type Location Nice", "type planting Olives", "check \"\"" })
        {
            phone.Run(command);
        }
        // The border is light grey again once the name has three or more characters.
        Assert.Equal(Colors.LightGray, border());
        phone.Run("tap \"Add project\"");

        phone.WaitFor<ProjectDevicesView>();
        Assert.Contains("Label \"Olives\"", phone.Run("back"));
        // The stored copy is checked, so IsStandBy being true proves the unnamed switch was set.
        var saved = Stored(phone, "Orchard");
        Assert.Equal((12, "Nice", "Olives", true), (saved.Size, saved.Location, saved.Planting, saved.IsStandBy));
    }

    [Fact]
    public void A_project_is_edited_and_a_server_error_rolls_the_edit_back()
    {
        using var phone = SignedIn();
        Save(phone, "Orchard");
        Save(phone, "Bee");
        GoHome(phone);
        // Tapping a listed project opens its settings with the fields filled in, and the Save
        // button shows only after a change.
        Assert.Contains("Entry #projectName \"Orchard\"", phone.Run("tap Orchard"));
        Assert.Contains("Button \"Save\"", phone.Run("type planting Vines"));
        Assert.Contains("Label \"Vines\"", Loaded(phone, "tap Save"));
        Assert.Equal("Vines", Stored(phone, "Orchard").Planting);

        // Orchard is deleted on the server behind the screen, so the next save is answered with
        // not found. After the alert, the list still shows Vines, not Figs.
        Delete(phone, "Orchard");
        phone.Run("tap Orchard");
        phone.Run("type planting Figs");
        Assert.Contains("=== Alert \"Error\" \"Project not found.\"", phone.Run("tap Save"));
        phone.Run("answer OK");
        var list = phone.Run("tap <-");
        Assert.Contains("Label \"Vines\"", list);
        Assert.DoesNotContain("Figs", list);
    }

    [Fact]
    public void A_project_is_deleted_after_yes_kept_after_no_and_dropped_silently_when_already_gone()
    {
        using var phone = SignedIn();
        Save(phone, "Orchard");
        Save(phone, "Bee");
        GoHome(phone);
        // Names are read in list order, so the first Delete button belongs to the first name,
        // whatever the sort order is.
        var first = Listed(phone, 0).Name;
        var other = Listed(phone, 1).Name;
        Assert.Contains("Delete this project?", phone.Run("tap Delete"));
        // No keeps the project in the list.
        Assert.Contains($"Label \"{first}\"", phone.Run("tap No"));

        // The first project is removed on the server before Yes is tapped, so the app drops it
        // from the list without any alert.
        Delete(phone, first);
        phone.Run("tap Delete");
        var list = phone.Run("tap Yes");
        Assert.DoesNotContain(first, list);
        Assert.Contains($"Label \"{other}\"", list);
        Assert.Empty(phone.Alerts);

        // The remaining project is deleted through the screen; with none left, home offers Add
        // project again.
        phone.Run("tap Delete");
        Assert.Contains("Button \"Add project\"", phone.Run("tap Yes"));
        Assert.Null(Stored(phone, other));
    }

    [Fact]
    public void A_modem_is_paired_and_replaced_unless_unknown_or_used()
    {
        using var phone = SignedIn();
        // Modems already held by other tests' projects are skipped; two are needed to test a
        // replacement.
        var modems = FreeModems(phone);
        Assert.True(modems.Length >= 2, "two catalogue modems must be free");
        try
        {
            Save(phone, "Orchard");
            Save(phone, "Bee");
            GoHome(phone);
            var (first, other) = (Listed(phone, 0).Name, Listed(phone, 1).Name);
            // Pair modem opens the scan page, and back returns home without pairing anything.
            phone.Run("tap \"Pair modem\"");
            phone.Page<ScanDevice>();
            phone.Run("back");
            phone.Page<HomePage>();

            phone.Run("tap \"Pair modem\"");
            // A three-digit id keeps the pair button disabled and the view model's border colour
            // red.
            Assert.Contains("Button #modemButton \"Pair modem\" (disabled)", phone.Run("type modemEntry 123"));
            Assert.Equal(Colors.Red, PhonePlatform.Ui.Invoke(() => ((ScanDeviceViewModel)phone.Page<ScanDevice>().BindingContext).ModemBorderColor));
            phone.Run("type modemEntry 20000009");
            // An id the server does not know gets the not-found alert.
            Assert.Contains("\"Modem not found.\"", phone.Run("tap \"Pair modem\""));
            phone.Run("answer OK");
            // The scan command fills the id in as a QR scan would; pairing shows it in the list
            // and stores it on the first project.
            phone.Run($"scan {modems[0]}");
            Assert.Contains($"Label \"{modems[0]}\"", phone.Run("tap \"Pair modem\""));
            Assert.Equal(modems[0], Stored(phone, first).ModemId);

            phone.Run("tap \"Replace modem\"");
            phone.Run($"type modemEntry {modems[1]}");
            // Replacing leaves modems[0] free for the second project.
            Assert.Contains($"Label \"{modems[1]}\"", phone.Run("tap \"Pair modem\""));
            Assert.Equal(modems[1], Stored(phone, first).ModemId);

            // The second project takes the freed modem.
            phone.Run("tap \"Pair modem#2\"");
            phone.Run($"type modemEntry {modems[0]}");
            Assert.Contains($"Label \"{modems[0]}\"", phone.Run("tap \"Pair modem\""));
            Assert.Equal(modems[0], Stored(phone, other).ModemId);
            phone.Run("tap \"Replace modem\"");
            phone.Run($"type modemEntry {modems[0]}");
            // modems[0] now belongs to the second project, so assigning it again is refused.
            Assert.Contains("\"This modem is already assigned to a project.\"", phone.Run("tap \"Pair modem\""));
        }
        finally
        {
            // Runs even when an assertion fails, so the paired modems become free for other tests.
            DeleteAll(phone);
        }
    }

    [Fact]
    public void A_modem_is_unpaired_with_its_devices_and_a_project_without_modem_gets_the_error()
    {
        using var phone = SignedIn();
        // One free modem is enough; Save pairs it and adds device 30000001 on the server.
        var modem = FreeModems(phone).First();
        try
        {
            Save(phone, "Orchard", modem, 30000001);
            GoHome(phone);
            // The single project opens on its devices page; back shows the list with the modem id.
            phone.WaitFor<ProjectDevicesView>();
            Assert.Contains($"Label \"{modem}\"", phone.Run("back"));
            Assert.Contains("Unpair the modem from this project?", phone.Run("tap \"Unpair modem\""));
            Assert.Contains("\"The modem has been unpaired from the project.\"", phone.Run("tap Yes"));
            // After OK, the list no longer shows the modem id.
            Assert.DoesNotContain($"Label \"{modem}\"", phone.Run("answer OK"));
            var saved = Stored(phone, "Orchard");
            Assert.Null(saved.ModemId);
            // Unpairing also removed the device from the stored schedule.
            Assert.Empty(saved.ProjectSchedule.Devices);

            // The project now has no modem, so a second unpair fails with the generic error.
            phone.Run("tap \"Unpair modem\"");
            Assert.Contains("\"Something went wrong. Please try again later.\"", phone.Run("tap Yes"));
            phone.Run("answer OK");
        }
        finally
        {
            DeleteAll(phone);
        }
    }
}
