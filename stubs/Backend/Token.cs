// Stand-in for the B2C sign-in service: the ROPC token endpoint that MSAL calls (password and refresh_token grants).
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Backend;

/// <summary>
/// Answers MSAL's token requests. A password grant signs in a confirmed subscription by phone and
/// PIN, and a refresh grant looks up the store. Either way, tokens are issued under a lock on the
/// store.
/// </summary>
public static class Token
{
    private static readonly string[] _oidcScopes = ["openid", "profile", "offline_access"];

    public static void MapToken(this WebApplication app, Store store) =>
        app.MapPost("tfp/{tenant}/{policy}/oauth2/v2.0/token", async (HttpRequest request, string tenant, string policy) =>
        {
            var form = await request.ReadFormAsync();
            Subscription? sub;
            (string Access, string Refresh) tokens = default;
            lock (store)
            {
                sub = form["grant_type"].ToString() switch
                {
                    "password" => SignIn(store, tenant, form["username"].ToString(), form["password"].ToString()),
                    "refresh_token" => store.ByRefreshToken(form["refresh_token"].ToString()),
                    _ => null
                };
                if (sub is not null) tokens = store.IssueTokens(sub.Id);
            }
            if (sub is null)
                return Results.Json(new { error = "invalid_grant", error_description = "Unknown user, wrong PIN or expired grant." }, statusCode: 400);

            // MSAL splits the home account id "{uid}.{utid}" at its last dot, so utid is a tenant GUID, as B2C sends.
            var tenantId = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(tenant.ToLowerInvariant())));
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var clientId = form["client_id"].ToString();
            // The ID token is unsigned (alg none), unlike B2C, which signs it.
            var idToken = $"{Encode(new { alg = "none", typ = "JWT" })}.{Encode(new
            {
                iss = $"{request.Scheme}://{request.Host}/{tenantId}/v2.0/", sub = sub.Id, oid = sub.Id, aud = clientId, tfp = policy,
                name = sub.UserName, ver = "1.0", iat = now, nbf = now, exp = now + 3600
            })}.";
            return Results.Json(new
            {
                access_token = tokens.Access, token_type = "Bearer", expires_in = 3600, ext_expires_in = 3600,
                scope = string.Join(' ', form["scope"].ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries).Except(_oidcScopes)),
                id_token = idToken, client_info = Encode(new { uid = sub.Id, utid = tenantId }), refresh_token = tokens.Refresh
            });
        });

    // username is "{phone}@{tenant}", password "Pin:{pin}"; only a confirmed subscription's current PIN signs in.
    private static Subscription? SignIn(Store store, string tenant, string username, string password)
    {
        var at = username.LastIndexOf('@');
        if (at < 0 || !username[(at + 1)..].Equals(tenant, StringComparison.OrdinalIgnoreCase) || !password.StartsWith("Pin:")) return null;
        return store.Subscriptions.FirstOrDefault(s => s.IsConfirmed && s.PhoneNumber == username[..at] && s.Pin == password[4..]);
    }

    private static string Encode(object value) => Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(value));
}
