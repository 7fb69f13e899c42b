/*
 * Gives the app its state by combining an HTTP API with on-device storage. All requests go through
 * the named HttpClient "client": projects are loaded, saved, fetched and deleted; status reports,
 * history and server time are queried; devices and modems are paired and unpaired with PATCH
 * bodies that differ only in their Operation value. Projects are cached as one JSON file per
 * project in the app data directory, named {accountId}:{projectId}.json. LoadProjects rebuilds an
 * account's cache, SaveProjectAsync rewrites the saved project, DeleteProject removes one file and
 * GetUnmodifiedProject copies a cached file back onto a given instance. The favorite project and
 * the selected language are kept in MAUI Preferences, and most failures surface as Exception whose
 * message is a status code name or the response body.
 */
using System.Collections.ObjectModel;
using System.Net.Http.Json;
using System.Text.Json;
using AlveNia.Core.Model;
using AlveNia.Core.Model.Accounts;
using AlveNia.Core.Model.Accounts.Services;
using AlveNia.Core.Model.DeviceManagement;
using AlveNia.Core.Model.Persistance;
using AlveNia.Core.Model.Schedule;
using AlveNia.Services.ApiClient.Model;

namespace AlveNia.Services.Local;

public class StateService(
    ISettings settings,
    IAuthenticationService authenticationService,
    IHttpClientFactory httpClientFactory) : IStateService
{
    private readonly ISettings _settings = settings;
    private readonly IAuthenticationService _authenticationService = authenticationService;

    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
    /// <summary>
    /// Case-insensitive matching lets server JSON in any property casing bind to the models; every
    /// deserialization here uses it, while the cache files are written with default options.
    /// </summary>
    private JsonSerializerOptions _jsonOptions = new() { PropertyNameCaseInsensitive = true };

    #region History
    public ObservableCollection<HistoryStatus> History { get; set; }
    #endregion

    #region Projects
    /// <summary>
    /// Holds the list from the last successful LoadProjects and stays empty until then; each load
    /// replaces it rather than merging.
    /// </summary>
    public IEnumerable<Project> Projects { get; private set; } = [];

    /// <summary>
    /// Without internet access it throws with message No_Internet_Access. On success it deletes all
    /// of the account's cached files before deserializing, so a body of JSON null leaves the cache
    /// empty while Projects keeps its old value. Each project gets an empty schedule and device
    /// list when those are missing, then is mapped, cached and collected.
    /// </summary>
    public async Task<IEnumerable<Project>> LoadProjects(string accountId)
    {
        if (!IsInternetAccessAvailable)
        {
            throw new Exception("No_Internet_Access");
        }

        var client = _httpClientFactory.CreateClient("client");

        var response = await client.GetAsync($"api/accounts/{accountId}/projects");
        if (response.IsSuccessStatusCode)
        {
            DeleteLocalProjects(accountId);
            var json = await response.Content.ReadAsStringAsync();
            var dtoProjects = JsonSerializer.Deserialize<IEnumerable<ProjectDto>>(json, _jsonOptions);

            if (dtoProjects == null)
            {
                return [];
            }
            List<Project> mappedProjects = [];
            Project project;
            foreach (var dtoProject in dtoProjects)
            {
                dtoProject.ProjectSchedule ??= new ProjectScheduleDto();
                dtoProject.ProjectSchedule.Devices ??= [];
                project = dtoProject.ToProject();
                UpdateLocalProject(accountId, project);
                mappedProjects.Add(project);
            }
            Projects = mappedProjects;
            return mappedProjects;
        }
        // A non-success status becomes the exception message by its enum name, for example a 404
        // gives NotFound.
        throw new Exception(response.StatusCode.ToString());
    }

    /// <summary>
    /// True only for full Internet access; MAUI states such as ConstrainedInternet or Local count
    /// as unavailable.
    /// </summary>
    public bool IsInternetAccessAvailable
        => Microsoft.Maui.Networking.Connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet;

    public void DeleteLocalProjects(string accountId, Guid? projectId = null)
    {
        // Without projectId the mask acc1:*.json matches every cached project of account acc1;
        // with one it matches only acc1:{projectId}.json.
        var fileNameMask = projectId == null ? $"{accountId}:*.json" : $"{accountId}:{projectId}.json";
        var filesToBeDeleted = Directory.GetFiles(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, fileNameMask);
        foreach (var file in filesToBeDeleted)
        {
            File.Delete(file);
        }
    }

    /// <summary>
    /// Writes the project to its cache path; the StreamWriter created on a path truncates, so any
    /// earlier copy is overwritten.
    /// </summary>
    private void UpdateLocalProject(string accountId, Project project)
    {
        var filePath = Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory,
            $"{accountId}:{project.Id}.json");

        var projectJson = JsonSerializer.Serialize(project);
        using var outputFile = new StreamWriter(filePath);
        outputFile.Write(projectJson);
    }

    /// <summary>
    /// Replaces the given project's data with its cached copy through CopyTo, discarding in-memory
    /// edits. It returns nothing, so the result is the mutated argument; with no file, or a file
    /// holding JSON null, the argument is left as it is.
    /// </summary>
    public void GetUnmodifiedProject(string accountId, Project project)
    {
        var filePath = Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory,
            $"{accountId}:{project.Id}.json");

        if (!File.Exists(filePath))
        {
            return;
        }

        using var fileStream = File.OpenRead(filePath);
        var localProject = JsonSerializer.Deserialize<Project>(fileStream, _jsonOptions);
        localProject?.CopyTo(project);
    }

    /// <summary>
    /// Stamps the current user id, then POSTs a new project or PUTs an existing one with the
    /// api-version 2.0 header. On success the server's returned project is mapped, cached and
    /// returned; otherwise it throws with the response body, or with empty_project when the body is
    /// JSON null.
    /// </summary>
    public async Task<Project> SaveProjectAsync(string accountId, Project project)
    {
        var client = _httpClientFactory.CreateClient("client");
        client.DefaultRequestHeaders.Add("api-version", "2.0");

        project.UserId = _authenticationService.CurrentUserId;

        ProjectDto dto;
        Func<Task<HttpResponseMessage>> sendRequest;
        if (project.IsNew) // new project
        {
            project.AccountId = accountId; //required during project creation 
            project.ProjectSchedule =
                new ProjectSchedule { ScheduleVersion = 1 }; // required during project creation 
            dto = project.ToNewProjectDto();
            sendRequest = () => client.PostAsJsonAsync($"api/accounts/{accountId}/projects", dto);
        }
        else // update existing project
        {
            dto = project.ToUpdatedProjectDto();
            sendRequest = () => client.PutAsJsonAsync($"api/accounts/{accountId}/projects/{project.Id}", dto);
        }

        // Fills a missing schedule, device list and each device's schedule list with empty ones,
        // so the request body carries empty collections in place of nulls.
        dto.ProjectSchedule ??= new ProjectScheduleDto();
        dto.ProjectSchedule.Devices ??= [];
        foreach (var device in dto.ProjectSchedule.Devices)
        {
            device.Schedule ??= [];
        }

        string error = "unkown";
        // Sent only now, once the defaults above are in the body.
        var response = await sendRequest();

        if (response.IsSuccessStatusCode)
        {
            var json = await response.Content.ReadAsStringAsync();
            var dtoProject = JsonSerializer.Deserialize<ProjectDto>(json, _jsonOptions);

            if (dtoProject != null)
            {
                var mappedProject = dtoProject.ToProject();
                UpdateLocalProject(accountId, mappedProject);
                return mappedProject;
            }
            else
            {
                error = "empty_project";
            }
        }
        else
        {
            error = await response.Content.ReadAsStringAsync();
        }

        throw new Exception(error);
    }

    /// <summary>
    /// Without internet access it returns without doing anything and without throwing. Otherwise
    /// the cached file is removed only after the server confirms the delete; a failed status throws
    /// with its name and leaves the cache as it was.
    /// </summary>
    public async Task DeleteProject(string accountId, Guid projectId)
    {
        if (IsInternetAccessAvailable)
        {
            var client = _httpClientFactory.CreateClient("client");

            var response = await client.DeleteAsync($"api/accounts/{accountId}/projects/{projectId}");
            if (response.IsSuccessStatusCode)
            {
                DeleteLocalProjects(accountId, projectId);
            }
            else
            {
                throw new Exception(response.StatusCode.ToString());
            }
        }
    }

    /// <summary>
    /// Fetches one project from the server without reading or writing the cache. It returns null
    /// when the body is JSON null and throws with the response body on failure; no schedule
    /// defaults are filled in here.
    /// </summary>
    public async Task<Project> GetProject(string accountId, Guid projectId)
    {
        var client = _httpClientFactory.CreateClient("client");

        var response = await client.GetAsync($"api/accounts/{accountId}/projects/{projectId}");
        if (response.IsSuccessStatusCode)
        {
            var content = await response.Content.ReadAsStringAsync();
            var dtoProject = JsonSerializer.Deserialize<ProjectDto>(content, _jsonOptions);

            if (dtoProject is null)
            {
                return null;
            }
            return dtoProject.ToProject();
        }
        throw new Exception(await response.Content.ReadAsStringAsync());
    }
    #endregion

    /// <summary>
    /// Reads Subscription.json from app data and returns null when the file is missing or holds
    /// JSON null.
    /// </summary>
    public Subscription GetSubscription()
    {
        var filePath = Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, "Subscription.json");
        if (File.Exists(filePath))
        {
            var json = File.ReadAllText(filePath);
            var subscription = JsonSerializer.Deserialize<Subscription>(json, _jsonOptions);
            if (subscription is not null)
            {
                return subscription;
            }
        }
        return null;
    }

    #region Status Report
    /// <summary>
    /// A failed status gives DateTimeOffset.MinValue rather than an exception, so callers have to
    /// treat MinValue as an unknown time.
    /// </summary>
    public async Task<DateTimeOffset> GetServerTime()
    {
        var client = _httpClientFactory.CreateClient("client");
        var response = await client.GetAsync("time");

        if (response.IsSuccessStatusCode)
        {
            var data = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<DateTimeOffset>(data, _jsonOptions);
        }
        else
        {
            return DateTimeOffset.MinValue;
        }
    }

    /// <summary>
    /// Failures are told apart by message: Get_Status_Failed for a non-success status,
    /// Mapping_Status_Failed when the body is JSON null.
    /// </summary>
    public async Task<StatusReport> GetStatusReport(string accountId, string routerId)
    {
        var client = _httpClientFactory.CreateClient("client");

        var response = await client.GetAsync($"api/status?accountId={accountId}&routerId={routerId}");

        if (response.IsSuccessStatusCode)
        {
            var content = await response.Content.ReadAsStringAsync();

            var status = JsonSerializer.Deserialize<StatusReport>(content, _jsonOptions);
            if (status != null)
            {
                return status;
            }
            throw new Exception("Mapping_Status_Failed");
        }
        throw new Exception("Get_Status_Failed");
    }

    public async Task<ObservableCollection<HistoryStatus>> GetHistoryStatusAsync(string accountId, long? routerId, HistoryFilter historyFilter)
    {
        var client = _httpClientFactory.CreateClient("client");
        // The filter travels as a UTF-8 JSON body, while account and router go in the query.
        var jsonContent = new StringContent(JsonSerializer.Serialize(historyFilter), System.Text.Encoding.UTF8, "application/json");
        // accountId is URL-escaped; a null routerId interpolates as an empty string, giving
        // routerId= with no value.
        var response = await client.PostAsync($"api/status/history?accountId={Uri.EscapeDataString(accountId)}&routerId={routerId}", jsonContent);
        if (response.IsSuccessStatusCode)
        {
            var content = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<ObservableCollection<HistoryStatus>>(content, _jsonOptions);
        }
        throw new Exception(response.StatusCode.ToString());
    }

    #endregion

    #region Device Management
    /// <summary>
    /// Sends Operation Pair to api/devices/pairing, the same endpoint UnpairDevice uses with
    /// Unpair. The reply is read with ReadFromJsonAsync's web defaults instead of _jsonOptions, and
    /// a JSON null body gives null.
    /// </summary>
    public async Task<Device> PairDevice(ulong deviceId, ulong modemId)
    {
        var client = _httpClientFactory.CreateClient("client");
        var postBody = new { ModemId = modemId, DeviceId = deviceId, ClientId = "Mobile App", Operation = "Pair" };

        var response = await client.PatchAsJsonAsync("api/devices/pairing", postBody);
        if (response.IsSuccessStatusCode)
        {
            var dtoDevice = await response.Content.ReadFromJsonAsync<DeviceInfoDto>();
            if (dtoDevice is not null)
            {
                return dtoDevice.ToDevice();
            }
            return null;
        }
        throw new Exception(await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Sends Operation Assign to api/modems/Activate, the endpoint UnPairModem shares. It never
    /// returns false: success gives true and failure throws with the response body.
    /// </summary>
    public async Task<bool> PairModem(string accountId, Guid projectId, ulong modemRef)
    {
        HttpClient client = _httpClientFactory.CreateClient("client");
        var postBody = new
        {
            ModemRef = modemRef,
            ProjectId = projectId,
            ClientId = "Mobile App",
            Operation = "Assign",
            AccountId = accountId
        };

        var response = await client.PatchAsJsonAsync("api/modems/Activate", postBody);
        if (response.IsSuccessStatusCode)
        {
            return true;
        }
        throw new Exception(await response.Content.ReadAsStringAsync());
    }

        /// <summary>
        /// Same request as PairModem except for Operation Unassign; it returns true or throws.
        /// </summary>
        public async Task<bool> UnPairModem(string accountId, Guid projectId, ulong modemRef)
    {
        HttpClient client = _httpClientFactory.CreateClient("client");
        var postBody = new
        {
            ModemRef = modemRef,
            ProjectId = projectId,
            ClientId = "Mobile App",
            Operation = "Unassign",
            AccountId = accountId
        };

        var response = await client.PatchAsJsonAsync("api/modems/Activate", postBody);
        if (response.IsSuccessStatusCode)
        {
            return true;
        }
        throw new Exception(await response.Content.ReadAsStringAsync());
    }


    /// <summary>
    /// Same pairing endpoint as PairDevice with Operation Unpair; it returns true or throws with
    /// the response body.
    /// </summary>
    public async Task<bool> UnpairDevice(ulong deviceId, ulong modemId)
    {
        HttpClient client = _httpClientFactory.CreateClient("client");
        var postBody = new { ModemId = modemId, DeviceId = deviceId, ClientId = "Mobile App", Operation = "Unpair" };

        var response = await client.PatchAsJsonAsync("api/devices/pairing", postBody);
        if (response.IsSuccessStatusCode)
        {
            return true;
        }
        throw new Exception(await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Reads the per-account key {accountId}:FavoriteProject, where Guid.Empty means no favorite;
    /// Guid.Parse throws if the stored text is not a GUID.
    /// </summary>
    public Guid GetFavoriteProject(string accountId)
    {
        if (Preferences.ContainsKey($"{accountId}:FavoriteProject"))
        {
            var favorite = Preferences.Get($"{accountId}:FavoriteProject", null);
            return favorite is not null ? Guid.Parse(favorite) : Guid.Empty;
        }
        else
        {
            return Guid.Empty;
        }
    }

    /// <summary>
    /// Stores projectId as text under the key GetFavoriteProject reads; saving Guid.Empty reads
    /// back as no favorite.
    /// </summary>
    public void SaveFavoriteProject(string accountId, Guid projectId)
    {
        if (Preferences.ContainsKey($"{accountId}:FavoriteProject"))
        {
            Preferences.Remove($"{accountId}:FavoriteProject");
        }
        Preferences.Set($"{accountId}:FavoriteProject", projectId.ToString());
    }

    /// <summary>
    /// Deserializes the pairable-device reply straight into Device with no DTO mapping, unlike
    /// PairDevice.
    /// </summary>
    public async Task<Device> GetDevice(ulong deviceId)
    {
        HttpClient client = _httpClientFactory.CreateClient("client");

        var response = await client.GetAsync($"api/devices/pairable/{deviceId}");
        if (response.IsSuccessStatusCode)
        {
            return JsonSerializer.Deserialize<Device>(await response.Content.ReadAsStringAsync(), _jsonOptions);
        }
        throw new Exception(await response.Content.ReadAsStringAsync());
    }

    #endregion

    /// <summary>
    /// Deserializes the assignable-modem reply straight into Modem; failure throws with the
    /// response body.
    /// </summary>
    public async Task<Modem> GetModem(ulong modemId)
    {
        HttpClient client = _httpClientFactory.CreateClient("client");

        var response = await client.GetAsync($"api/modems/assignable/{modemId}");
        if (response.IsSuccessStatusCode)
        {
            return JsonSerializer.Deserialize<Modem>(await response.Content.ReadAsStringAsync(), _jsonOptions);
        }
        throw new Exception(await response.Content.ReadAsStringAsync());
    }

    #region Language Settings
    public void SaveSelectedLanguage(string language)
    {
        if (Preferences.ContainsKey("SelectedLanguage"))
        {
            Preferences.Remove("SelectedLanguage");
        }
        Preferences.Set("SelectedLanguage", language);
    }
    /// <summary>
    /// Falls back to the current culture's name, for example en-US, when no language has been
    /// saved.
    /// </summary>
    public string GetSelectedLanguage()
        => Preferences.Get("SelectedLanguage", System.Globalization.CultureInfo.CurrentCulture.Name);
    #endregion
}
