/*
 * Calls the subscription REST endpoints through the named "subscription" HttpClient and reads JSON
 * case-insensitively. Reads either deserialize a Subscription or throw with the status name or the
 * response body. Validation returns a string instead of throwing, and deletion and PIN reset map
 * status codes to results. SignIn alone goes through IAuthenticationService rather than HTTP.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using AlveNia.Core.Model.Accounts;
using AlveNia.Core.Model.Accounts.Services;

namespace AlveNia.Services.ApiClient;

/// <summary>
/// Errors come back as the server's error code, or as the status name where the callers
/// switch on it ("NotFound", "OK", "InternalServerError").
/// </summary>
public class SubscriptionService(IHttpClientFactory httpClientFactory, IAuthenticationService authenticationService) : ISubscriptionService
{
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
    private readonly IAuthenticationService _authenticationService = authenticationService;
    /// <summary>
    /// With case-insensitive names, camelCase JSON fills PascalCase properties.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions = new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// Each access asks the factory for a new client, so every call uses a separately created
    /// instance.
    /// </summary>
    private HttpClient Client => _httpClientFactory.CreateClient("subscription");

    /// <summary>
    /// Blocks the caller until the login finishes and returns its success flag.
    /// </summary>
    public bool SignIn(SignInRequest signInRequest)
        => _authenticationService.LoginAsync(signInRequest.PhoneNumber, signInRequest.Pin).GetAwaiter().GetResult();

    public async Task<string> CreateNewSubscription(SubscriptionRequest subscriptionRequest)
    {
        var response = await Client.PostAsJsonAsync("api/subscriptions", subscriptionRequest);
        var content = await response.Content.ReadAsStringAsync();
        // On failure, the response body becomes the exception message.
        return response.IsSuccessStatusCode ? content : throw new Exception(content);
    }

    public async Task<Subscription> GetSubscription(string subId)
    {
        // Escaping keeps the id inside one path segment, even when it contains a slash or a space.
        var response = await Client.GetAsync($"api/subscriptions/{Uri.EscapeDataString(subId)}");
        if (!response.IsSuccessStatusCode)
        {
            // The message is the status name, such as "NotFound".
            throw new Exception(response.StatusCode.ToString());
        }
        return await response.Content.ReadFromJsonAsync<Subscription>(_jsonOptions);
    }

    public async Task<Subscription> GetSubscriptionByPhoneNumber(string phoneNumber)
    {
        var response = await Client.GetAsync($"api/subscriptions?phoneNumber={Uri.EscapeDataString(phoneNumber)}");
        if (!response.IsSuccessStatusCode)
        {
            // Unlike GetSubscription, this uses the response body as the message.
            throw new Exception(await response.Content.ReadAsStringAsync());
        }
        return await response.Content.ReadFromJsonAsync<Subscription>(_jsonOptions);
    }

    public async Task<string> ValidateSubscriptionChallenge(ValidationRequest validationRequest)
    {
        try
        {
            var response = await Client.PostAsJsonAsync("api/subscriptions/validate", validationRequest);
            // Success and 5xx responses return the status name, for example "OK" or
            // "InternalServerError". Other errors, such as a 404, return the body. A thrown
            // exception returns its message.
            return response.IsSuccessStatusCode || response.StatusCode >= HttpStatusCode.InternalServerError
                ? response.StatusCode.ToString()
                : await response.Content.ReadAsStringAsync();
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    /// <summary>
    /// The file is overwritten whole, using default serializer options.
    /// </summary>
    public void UpdateSubscriptionLocalData(Subscription subscription, string subPath)
        => File.WriteAllText(subPath, JsonSerializer.Serialize(subscription));

    public async Task<bool> UnsubscribeUser(string phoneNumber)
    {
        var response = await Client.DeleteAsync($"api/subscriptions/{Uri.EscapeDataString(phoneNumber)}");
        // A 404 becomes "Subscription_NotFound", and any other failure becomes
        // "Unsubscription_Failed".
        return response.IsSuccessStatusCode ? true
            : throw new Exception(response.StatusCode == HttpStatusCode.NotFound ? "Subscription_NotFound" : "Unsubscription_Failed");
    }

    public async Task<bool> ResetPINCode(string phoneNumber)
    {
        var response = await Client.PostAsync($"api/subscriptions/{Uri.EscapeDataString(phoneNumber)}/reset-pin", null);
        // Only a 404 throws. Other failures return false.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            throw new Exception(await response.Content.ReadAsStringAsync());
        }
        return response.IsSuccessStatusCode;
    }
}
