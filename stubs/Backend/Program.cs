// Stand-in for the app's backend: client REST API, subscription API (with an SMS gateway that prints PINs),
// B2C token endpoint and SignalR status hub, all data in memory.
using System.Security.Claims;
using System.Text.RegularExpressions;
using Backend;
using Microsoft.AspNetCore.SignalR;

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] is null) builder.WebHost.UseUrls("https://localhost:5443");
builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.AspNetCore.Server.Kestrel", LogLevel.Error);
builder.Services.AddSingleton<Store>();
builder.Services.AddSignalR();
var app = builder.Build();
var s = app.Services.GetRequiredService<Store>();
var hub = app.Services.GetRequiredService<IHubContext<StatusHub>>();

// Bearer token (header, or access_token query for SignalR WebSockets) on the client API and the hub;
// the user's name is the subscription's phone number, which is the app's account id.
app.Use(async (context, next) =>
{
    var path = context.Request.Path;
    if ((path.StartsWithSegments("/api") && !path.StartsWithSegments("/api/subscriptions"))
        || path.StartsWithSegments("/time") || path.StartsWithSegments("/signalR"))
    {
        var header = context.Request.Headers.Authorization.ToString();
        var token = header.StartsWith("Bearer ") ? header[7..] : context.Request.Query["access_token"].ToString();
        Subscription? sub;
        lock (s) sub = s.ByAccessToken(token);
        if (sub is null)
        {
            context.Response.StatusCode = 401;
            return;
        }
        context.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, sub.PhoneNumber)], "Bearer"));
    }
    await next();
});

static IResult Error(int status, string code) => Results.Text(code, "text/plain", null, status);
static bool Owns(ClaimsPrincipal user, string? accountId) => user.Identity?.Name == accountId;

async Task<IResult> Save(string accountId, Guid? id, ProjectDto project)
{
    (ProjectDto? Saved, int Status, string Error, ulong? OldModemId) r;
    lock (s) r = s.Save(accountId, id, project);
    if (r.Saved is null) return Error(r.Status, r.Error);
    foreach (var modem in new[] { r.Saved.ModemId, r.OldModemId }.OfType<ulong>().Distinct())
        await hub.Clients.Group(StatusHub.Group(accountId, modem.ToString())).SendAsync("UpdateStatus", s.Report(modem.ToString(), accountId));
    return Results.Ok(r.Saved);
}

app.MapGet("time", () => DateTimeOffset.UtcNow);

var projects = app.MapGroup("api/accounts/{accountId}/projects").AddEndpointFilter(async (context, next) =>
    Owns(context.HttpContext.User, context.HttpContext.GetRouteValue("accountId") as string) ? await next(context) : Error(403, "Unauthorized_Account"));
projects.MapGet("", (string accountId) => { lock (s) return s.Projects.Values.Where(p => p.AccountId == accountId).ToList(); });
projects.MapGet("{id:guid}", (string accountId, Guid id) => { lock (s) return s.Find(accountId, id) is { } p ? Results.Ok(p) : Error(404, "Not_Found"); });
projects.MapPost("", (string accountId, ProjectDto project) => Save(accountId, null, project));
projects.MapPut("{id:guid}", (string accountId, Guid id, ProjectDto project) => Save(accountId, id, project));
projects.MapDelete("{id:guid}", (string accountId, Guid id) => { lock (s) return s.Find(accountId, id) is not null && s.Projects.Remove(id) ? Results.Ok() : Results.NotFound(); });

app.MapGet("api/modems/assignable/{id}", (ulong id) =>
{
    lock (s)
        return !s.Modems.ContainsKey(id) ? Error(404, "Modem_NotFound")
            : s.Projects.Values.Any(p => p.ModemId == id) ? Error(409, "Modem_Already_Assigned")
            : Results.Ok(new { modemId = id, modemReference = (long)id });
});
app.MapGet("api/devices/pairable/{id}", (ulong id) =>
{
    lock (s)
        return !s.Devices.TryGetValue(id, out var d) ? Error(404, "Device_NotFound")
            : s.Projects.Values.Any(p => p.ProjectSchedule?.Devices?.Any(x => x.DeviceId == id) == true) ? Error(409, "Already_Paired")
            : Results.Ok(new { mac = id, type = d.Type });
});
app.MapPatch("api/devices/pairing", (PairingRequest r) =>
{
    lock (s)
        return !s.Devices.TryGetValue(r.DeviceId, out var d) ? Error(404, "Device_NotFound")
            : (r.Action ?? r.Operation) == "Pair" ? Results.Ok(new { mac = r.DeviceId, type = d.Type }) : Results.Ok();
});
app.MapPatch("api/modems/Activate", (ActivationRequest r, ClaimsPrincipal user) =>
{
    if (!Owns(user, r.AccountId)) return Task.FromResult(Error(403, "Unauthorized_Account"));
    ProjectDto? project;
    lock (s) project = Guid.TryParse(r.ProjectId ?? r.ProjectCode, out var id) ? s.Find(r.AccountId, id) : null;
    if (project is null) return Task.FromResult(Error(404, "Not_Found"));
    var assign = (r.Action ?? r.Operation) == "Assign";
    if (assign && r.ModemRef is null) return Task.FromResult(Error(400, "Modem_IsNull"));
    return Save(r.AccountId, project.Id, project with { ModemId = assign ? r.ModemRef : null });
});

app.MapGet("api/status", (string accountId, string routerId, ClaimsPrincipal user) =>
    Owns(user, accountId) ? Results.Ok(s.Report(routerId, accountId)) : Error(403, "Unauthorized_Account"));
app.MapPost("api/status/history", (string accountId, string? routerId, HistoryFilter filter, ClaimsPrincipal user) =>
{
    if (!Owns(user, accountId)) return Error(403, "Unauthorized_Account");
    lock (s) return Results.Ok(s.History(accountId, routerId, filter));
});
app.MapHub<StatusHub>("signalR");

var subscriptions = app.MapGroup("api/subscriptions");
subscriptions.MapPost("", (SubscriptionRequest r) =>
{
    if (string.IsNullOrWhiteSpace(r.UserName) || string.IsNullOrWhiteSpace(r.PhoneNumber)) return Error(400, "Empty_Subscription_Request");
    if (!Regex.IsMatch(r.PhoneNumber, @"^\+?\d{6,15}$")) return Error(400, "Invalid_Phone_Number");
    lock (s)
    {
        var same = s.Subscriptions.Where(x => x.PhoneNumber == r.PhoneNumber).ToList();
        if (same.Any(x => x.IsConfirmed)) return Error(409, "PhoneNumber_Exist");
        if (same.Any(x => x.UserName == r.UserName)) return Error(409, "User_Already_Subscribed");
        s.Subscriptions.RemoveAll(same.Contains);
        var sub = new Subscription { Id = Guid.NewGuid().ToString(), PhoneNumber = r.PhoneNumber, UserName = r.UserName };
        s.Subscriptions.Add(sub);
        s.SendPin(sub);
        return Results.Text(sub.Id);
    }
});
subscriptions.MapGet("{id}", (string id) => Find(x => x.Id == id));
// An unescaped '+' in a query string arrives as a space.
subscriptions.MapGet("", (string phoneNumber) => Find(x => x.PhoneNumber == phoneNumber.Replace(' ', '+')));
subscriptions.MapPost("validate", (ValidationRequest r) =>
{
    lock (s)
    {
        var sub = s.Subscriptions.FirstOrDefault(x => x.Id == r.SubscriptionId);
        if (sub is null) return Error(404, "Subscription_NotFound");
        if (sub.Pin != r.Pin) return Error(400, "Wrong_Pin");
        sub.IsConfirmed = sub.IsActive = true;
        return Results.Ok();
    }
});
subscriptions.MapDelete("{phone}", (string phone) =>
{
    lock (s) return s.Subscriptions.RemoveAll(x => x.PhoneNumber == phone) > 0 ? Results.Ok() : Error(404, "Subscription_NotFound");
});
subscriptions.MapPost("{phone}/reset-pin", (string phone) =>
{
    lock (s)
    {
        var sub = s.Subscriptions.FirstOrDefault(x => x.PhoneNumber == phone && x.IsConfirmed);
        if (sub is null) return Error(404, "Request_Not_Found");
        s.SendPin(sub);
        return Results.Ok();
    }
});

IResult Find(Func<Subscription, bool> match)
{
    lock (s) return s.Subscriptions.FirstOrDefault(match) is { } sub ? Results.Ok(sub) : Error(404, "Subscription_NotFound");
}

app.MapToken(s);

await app.StartAsync();
Console.WriteLine($"Backend listening on {string.Join(", ", app.Urls)}");
Console.Out.Flush();
await app.WaitForShutdownAsync();

record SubscriptionRequest(string UserName, string PhoneNumber);
record ValidationRequest(string SubscriptionId, string Pin);
record PairingRequest(ulong? ModemId, ulong DeviceId, string? Action, string? Operation);
record ActivationRequest(ulong? ModemRef, string? ProjectId, string? ProjectCode, string? Action, string? Operation, string AccountId);
