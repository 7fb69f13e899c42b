/*
 * Manages an account's projects and pairs devices and modems with a remote API. Creating,
 * updating, fetching, deleting and modem replacement all go through the injected state service,
 * keyed by account id and project Guid. Each pairing call builds an anonymous JSON body tagged
 * with Source and Action and sends it as an HTTP PATCH through the factory's client named
 * "client". A non-success status becomes an Exception whose message is the response body text.
 */
#nullable enable
using System.Net.Http.Json;
using System.Text.Json;
using AlveNia.Core.Model;
using AlveNia.Core.Model.Accounts.Services;
using AlveNia.Core.Model.DeviceManagement;
using AlveNia.Core.Model.Persistance;
using AlveNia.Core.Model.Schedule;
using AlveNia.Core.Model.Schedule.Services;
using AlveNia.Services.ApiClient.Model;

namespace AlveNia.Services.Local;

public class ProjectService : IProjectService
{
    private readonly IStateService _stateService;
    private readonly IAuthenticationService _authenticationService;
    private readonly ISettings _settings;
    private readonly IHttpClientFactory _httpClientFactory;

    public ProjectService(IStateService stateService, IAuthenticationService authenticationService, ISettings settings, IHttpClientFactory httpClientFactory)
    {
        _stateService = stateService;
        _authenticationService = authenticationService;
        _settings = settings;
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// CreateProject and UpdateProject both call SaveProjectAsync, so they store a project the same
    /// way.
    /// </summary>
    public async Task CreateProject(string accountId, Project project)
    {
       await _stateService.SaveProjectAsync(accountId, project);
    }

    public async Task UpdateProject(string accountId, Project project)
    {
        await _stateService.SaveProjectAsync(accountId, project);
    }

    public async Task<Project?> GetProject(string accountId, string projectid)
    {
        // Guid.Parse throws FormatException when projectid is not a valid Guid string, before the
        // state service is called.
        return await _stateService.GetProject(accountId, Guid.Parse(projectid));
    }

    public async Task DeleteProject(string accountId, Project project)
    {
        await _stateService.DeleteProject(accountId, project.Id);
    }

    public async Task ReplaceModem(string accountId, Project project, Modem modem)
    {
        // The caller's project instance is changed before saving, so it holds the new modem even
        // if the save then fails.
        project.Modem = modem;
        await _stateService.SaveProjectAsync(accountId, project);
    }

    public DeviceSchedule GetDevice(string accountId, Project project, ulong deviceId)
    {
        // Single throws InvalidOperationException when no device, or more than one device, in the
        // schedule has this deviceId.
        return project.ProjectSchedule.Devices.Single(item => item.DeviceId == deviceId);
    }

    /// <summary>
    /// Returns the mapped device on success, or null when the success body deserializes to null,
    /// such as a literal JSON null.
    /// </summary>
    public async Task<AlveNia.Core.Model.DeviceManagement.Device?> PairDevice(ulong deviceId, long? modemId)
    {
        // The relative paths below resolve against the base address of the client registered as
        // "client".
        var httpClient = _httpClientFactory.CreateClient("client");
        var data = new {
            ModemId = modemId,
            DeviceId = deviceId,
            Source = "Mobile App",
            Action = "Pair"
        };
        var result = await httpClient.PatchAsJsonAsync("api/devices/pairing", data);
        if (result.IsSuccessStatusCode)
        {
            var dto = await result.Content.ReadFromJsonAsync<DeviceInfoDto>();
            if (dto != null)
            {
                return ObjectMapper.ToDevice(dto);
            }

            return null;
        }

        throw new Exception(await result.Content.ReadAsStringAsync());
    }

    public async Task<bool> PairModem(string accountId, string projectId, long modemRef)
    {
        var httpClient = _httpClientFactory.CreateClient("client");
        var data = new
        {
            ModemRef = modemRef,
            ProjectCode = projectId,
            Source = "Mobile App",
            Action = "Assign",
            AccountId = accountId
        };
        // PairModem and UnPairModem use the same endpoint and differ only in Action, "Assign"
        // versus "Unassign". Each returns true or throws, and never returns false.
        var result = await httpClient.PatchAsJsonAsync("api/modems/Activate", data);
        if (result.IsSuccessStatusCode)
        {

            return true;
        }

        throw new Exception(await result.Content.ReadAsStringAsync());
    }

    public async Task<bool> UnPairModem(string accountId, string projectId, long? modemRef)
    {
        var httpClient = _httpClientFactory.CreateClient("client");
        // A null modemRef is sent as a JSON null, because System.Text.Json writes null properties
        // by default.
        var data = new
        {
            ModemRef = modemRef,
            ProjectCode = projectId,
            Source = "Mobile App",
            Action = "Unassign",
            AccountId = accountId
        };
        var result = await httpClient.PatchAsJsonAsync("api/modems/Activate", data);
        if (result.IsSuccessStatusCode)
        {

            return true;
        }

        throw new Exception(await result.Content.ReadAsStringAsync());
    }


    public async Task<bool> UnpairDevice(ulong deviceId, long? modemId)
    {
        var httpClient = _httpClientFactory.CreateClient("client");
        var data = new
        {
            ModemId = modemId,
            DeviceId = deviceId,
            Source = "Mobile App",
            Action = "Unpair"
        };
        // On success the response body is not read, so any content it carries is ignored.
        var result = await httpClient.PatchAsJsonAsync("api/devices/pairing", data);
        if (result.IsSuccessStatusCode)
        {
            return true;
        }

        throw new Exception(await result.Content.ReadAsStringAsync());
    }

}
