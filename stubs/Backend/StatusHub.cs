// Stand-in for the backend's SignalR hub that sends modem and device status to the app.
using Microsoft.AspNetCore.SignalR;

namespace Backend;

public class StatusHub(Store store) : Hub
{
    public static string Group(string? accountId, string routerId) => $"{accountId}:{routerId}";

    /// <summary>
    /// The app names its modem in the App-RouterId header and gets its status on connecting.
    /// </summary>
    public override async Task OnConnectedAsync()
    {
        if (Context.GetHttpContext()?.Request.Headers["App-RouterId"].ToString() is { Length: > 0 } routerId)
        {
            await SendStatusReport(routerId);
        }
    }

    public async Task SendStatusReport(string routerId)
    {
        var accountId = Context.User?.Identity?.Name;
        await Groups.AddToGroupAsync(Context.ConnectionId, Group(accountId, routerId));
        await Clients.Caller.SendAsync("UpdateStatus", store.Report(routerId, accountId));
    }
}
