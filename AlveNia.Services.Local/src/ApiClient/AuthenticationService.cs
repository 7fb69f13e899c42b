/*
 * The constructor links MSAL's user token cache to a file in the app data directory. LoginAsync
 * and TryRestoreTokenAsync both store their AuthenticationResult in one shared field.
 * GetTokenAsync restores silently when that field is empty or close to expiry, and Logout clears
 * the accounts, the file and the field.
 */
using AlveNia.Core.Model;
using AlveNia.Core.Model.Accounts.Services;
using Microsoft.Identity.Client;

namespace AlveNia.Services.ApiClient;

/// <summary>
/// Signs in with the phone number and PIN (resource owner password flow) and keeps MSAL's token
/// cache in a file, so that a restart can sign in again silently.
/// </summary>
public class AuthenticationService : IAuthenticationService
{
    private readonly IPublicClientApplication _publicClient;
    private readonly ISettings _settings;
    private readonly string _cacheFile = Path.Combine(FileSystem.Current.AppDataDirectory, "msal.cache");
    private AuthenticationResult _result;

    public AuthenticationService(IPublicClientApplication publicClient, ISettings settings)
    {
        _publicClient = publicClient;
        _settings = settings;
        // MSAL calls this before each cache read, so the file's contents replace the cache in
        // memory. Without a file, the cache starts empty.
        _publicClient.UserTokenCache.SetBeforeAccess(args =>
        {
            if (File.Exists(_cacheFile))
            {
                args.TokenCache.DeserializeMsalV3(File.ReadAllBytes(_cacheFile));
            }
        });
        // The file is rewritten only when MSAL reports that the cache changed.
        _publicClient.UserTokenCache.SetAfterAccess(args =>
        {
            if (args.HasStateChanged)
            {
                File.WriteAllBytes(_cacheFile, args.TokenCache.SerializeMsalV3());
            }
        });
    }

    private string[] Scopes => [_settings.UserAccessScope];

    /// <summary>
    /// This does not check expiry: an expired result still counts as authenticated.
    /// </summary>
    public bool IsAuthenticated => _result is not null;

    public string CurrentUserId => _result?.UniqueId;

    public async Task<bool> LoginAsync(string phoneNumber, string pin)
    {
        try
        {
            _result = await _publicClient.AcquireTokenByUsernamePassword(Scopes,
                string.Format(_settings.UserNameFormat, phoneNumber),
                string.Format(_settings.PasswordFormat, pin)).ExecuteAsync();
            return true;
        }
        catch (MsalServiceException)
        {
            // Only a service-side failure returns false here, and it also drops any earlier
            // result. Other exceptions pass to the caller.
            _result = null;
            return false;
        }
    }

    public async Task<bool> Logout()
    {
        foreach (var account in await _publicClient.GetAccountsAsync())
        {
            await _publicClient.RemoveAsync(account);
        }
        // The file is deleted after RemoveAsync, because removing accounts changes the cache and
        // the after-access hook writes the file again.
        File.Delete(_cacheFile);
        _result = null;
        return true;
    }

    public async Task<string> GetTokenAsync()
    {
        // A token with less than a minute left is refreshed early; for example, one expiring in 40
        // seconds.
        if (_result is null || _result.ExpiresOn <= DateTimeOffset.UtcNow.AddMinutes(1))
        {
            await TryRestoreTokenAsync();
        }
        // The result is null when no login has succeeded and the silent restore also failed.
        return _result?.AccessToken;
    }

    public async Task<bool> TryRestoreTokenAsync()
    {
        // Only the first cached account is used.
        var account = (await _publicClient.GetAccountsAsync()).FirstOrDefault();
        if (account is null)
        {
            return false;
        }
        try
        {
            _result = await _publicClient.AcquireTokenSilent(Scopes, account).ExecuteAsync();
            return true;
        }
        catch (MsalException)
        {
            return false;
        }
    }
}
