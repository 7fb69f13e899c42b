/*
 * Tests the app's services as MauiProgram registers them, without screens: subscription and login,
 * saving and deleting projects, catalogue lookups, the status hub, and the body the state service
 * sends. Each test installs the phone platform in a new temporary folder before building the app,
 * so no test sees another test's stored data. Server failures surface as plain exceptions whose
 * message is the server's code, and the tests compare that code. The last test replaces the HTTP
 * factory with SentBodies to see the raw request.
 */
using AlveNia.Core.Model.Accounts;
using AlveNia.Core.Model.Accounts.Services;
using AlveNia.Core.Model.Persistance;
using AlveNia.Core.Model.Schedule;
using AlveNia.Mobile;
using AlveNia.Services.Local;
using Host;
using Microsoft.Extensions.DependencyInjection;

namespace AlveNia.Tests;

/// <summary>
/// The app's own services, as MauiProgram builds them, against the backend stand-in.
/// </summary>
[Collection(BackendCollection.Name)]
public class ServicesTests(BackendFixture backend) : IClassFixture<BackendFixture>
{
    private static IServiceProvider AppServices()
    {
        // The platform has to be installed before the app is built.
        PhonePlatform.Install(Directory.CreateTempSubdirectory("alvenia-").FullName);
        return MauiProgram.CreateMauiApp().Services;
    }

    [Fact]
    public async Task A_confirmed_subscriber_signs_in_and_keeps_projects_on_the_server()
    {
        var services = AppServices();
        var subscriptions = services.GetRequiredService<ISubscriptionService>();
        var phone = BackendCollection.NewPhone();
        var id = await subscriptions.CreateNewSubscription(new SubscriptionRequest { UserName = "Ada Lovelace", PhoneNumber = phone });
        var pin = backend.LastPin(phone);
        // Picks a PIN that differs from the real one, whatever the real one is.
        var wrongPin = pin == "0000" ? "1111" : "0000";

        // A wrong PIN is answered with a code, not with an exception.
        Assert.Equal("Wrong_Pin", await subscriptions.ValidateSubscriptionChallenge(new ValidationRequest { SubscriptionId = id, Pin = wrongPin }));
        Assert.Equal("OK", await subscriptions.ValidateSubscriptionChallenge(new ValidationRequest { SubscriptionId = id, Pin = pin }));
        var authentication = services.GetRequiredService<IAuthenticationService>();
        Assert.False(await authentication.LoginAsync(phone, wrongPin));
        Assert.True(await authentication.LoginAsync(phone, pin));
        Assert.Equal(id, authentication.CurrentUserId);

        var state = services.GetRequiredService<IStateService>();
        var created = await state.SaveProjectAsync(phone, new Project { Name = "Orchard", Size = 4 });
        // The server assigns the id; Guid.Empty would mean the project was never saved.
        Assert.NotEqual(Guid.Empty, created.Id);
        created.Name = "Orchard north";
        created.ModemId = 20000001;
        // Saving again with the returned id updates the project instead of adding one, so the list
        // holds a single project.
        await state.SaveProjectAsync(phone, created);
        var listed = Assert.Single(await state.LoadProjects(phone));
        Assert.Equal(("Orchard north", 20000001UL), (listed.Name, listed.ModemId.Value));

        await state.DeleteProject(phone, created.Id);
        Assert.Empty(await state.LoadProjects(phone));
        // Deleting the same id a second time throws with the server's NotFound code.
        Assert.Equal("NotFound", (await Assert.ThrowsAsync<Exception>(() => state.DeleteProject(phone, created.Id))).Message);
    }

    [Fact]
    public async Task Catalogue_hardware_is_found_and_unknown_ids_fail_with_the_servers_code()
    {
        var services = AppServices();
        var phone = await BackendCollection.SignedInSubscriber(services, backend);
        var state = services.GetRequiredService<IStateService>();

        Assert.Equal(20000002UL, (await state.GetModem(20000002)).ModemId);
        Assert.Equal("VContact", (await state.GetDevice(30000002)).Type);
        // Unknown ids fail with codes specific to each kind of hardware.
        Assert.Equal("Modem_NotFound", (await Assert.ThrowsAsync<Exception>(() => state.GetModem(29999999))).Message);
        Assert.Equal("Device_NotFound", (await Assert.ThrowsAsync<Exception>(() => state.GetDevice(39999999))).Message);
    }

    [Fact]
    public async Task The_status_hub_reports_the_modem_and_devices_of_a_project()
    {
        var services = AppServices();
        var phone = await BackendCollection.SignedInSubscriber(services, backend);
        var state = services.GetRequiredService<IStateService>();
        var project = new Project { Name = "Greenhouse", ModemId = 20000003 };
        project = await state.SaveProjectAsync(phone, project);
        // The device is added after the first save, which returns the schedule the device goes
        // into.
        project.ProjectSchedule.Devices.Add(new DeviceSchedule { DeviceId = 30000004, DeviceName = "Tap", DeviceType = "VContact" });
        await state.SaveProjectAsync(phone, project);

        var notifications = services.GetRequiredService<INotificationService>();
        var received = new TaskCompletionSource<StatusReport>();
        // TrySetResult keeps only the first report and ignores later ones.
        notifications.OnDeviceStatusReceived += (_, report) => received.TrySetResult(report);
        Assert.True(await notifications.EnsureConnected(20000003));
        // Waits at most 20 s; WaitAsync throws a TimeoutException if no report arrives in time.
        var report = await received.Task.WaitAsync(TimeSpan.FromSeconds(20));

        Assert.True(report.Connected);
        // The report covers the modem and the device together; the ids are sorted because the
        // hub's order is not asserted.
        Assert.Equal([20000003UL, 30000004UL], report.DevicesStatus.Select(s => s.DeviceId).Order());
        await notifications.Disconnect();
        await state.DeleteProject(phone, project.Id);
    }

    [Fact]
    public async Task A_saved_project_is_sent_with_empty_lists_for_its_missing_schedules()
    {
        var sent = new SentBodies();
        // ActivatorUtilities takes the other constructor arguments from the app's services and
        // uses sent wherever its type fits a parameter.
        var state = ActivatorUtilities.CreateInstance<StateService>(AppServices(), sent);
        var project = new Project { Id = Guid.NewGuid(), Name = "Orchard", ProjectSchedule = new ProjectSchedule { Devices = [new DeviceSchedule { DeviceId = 30000001, Schedule = null }] } };

        // SentBodies answers 400 with the text Refused, which becomes the exception message.
        Assert.Equal("Refused", (await Assert.ThrowsAsync<Exception>(() => state.SaveProjectAsync("+33600000001", project))).Message);
        // The device's null schedule was sent as an empty JSON array.
        Assert.Contains("\"schedule\":[]", Assert.Single(sent.Bodies));
    }

    /// <summary>
    /// Keeps each request's body as it is when the request is sent, and refuses it.
    /// </summary>
    private sealed class SentBodies : HttpMessageHandler, IHttpClientFactory
    {
        public List<string> Bodies { get; } = [];

        /// <summary>
        /// disposeHandler is false, so disposing a client leaves this handler, and the bodies it
        /// has collected, intact.
        /// </summary>
        public HttpClient CreateClient(string name) => new(this, false) { BaseAddress = new Uri("https://localhost/") };

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Reads the body during the send, so it is recorded as it was at that moment.
            Bodies.Add(new StreamReader(request.Content!.ReadAsStream(cancellationToken)).ReadToEnd());
            return Task.FromResult(new HttpResponseMessage(System.Net.HttpStatusCode.BadRequest) { Content = new StringContent("Refused") });
        }
    }
}
