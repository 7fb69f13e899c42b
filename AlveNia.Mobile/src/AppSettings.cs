/*
 * Supplies the sign-in values and service addresses the app reads through ISettings. The
 * constructor fixes the sign-in values from a tenant name. The API base address is worked out on
 * first use: the API_SERVER_URL variable if it is set, otherwise a DNS lookup of a fixed host, and
 * the fixed host itself if that lookup fails. The base is kept in a static, so every instance
 * shares it, and the URIs are Lazy, so nothing is resolved until one of them is read.
 */
using System;
using AlveNia.Core.Model;

namespace AlveNia.Mobile
{
    public class AppSettings : ISettings
    {
        #region Static Properties

        /// <summary>
        /// Once set, this is never worked out again for the rest of the process, whichever instance
        /// reads it.
        /// </summary>
        private static string ServerUrl { get; set; }

        /// <summary>
        /// API_SERVER_URL points the app at another server (API, SignalR and sign-in), e.g. https://localhost:5443/.
        /// </summary>
        private static string ServerOverride => Environment.GetEnvironmentVariable("API_SERVER_URL") is { Length: > 0 } url
            ? url.TrimEnd('/') + "/"
            : null;

        #endregion

        #region Constructor

        public AppSettings()
        {
            var TenantName = "sampletenant";
            ClientID = "00000000-0000-0000-0000-000000000000";
            SignUpSignInPolicy = "B2C_1_ROPC";
            Tenant = $"{TenantName}.onmicrosoft.com";
            AuthorityUrl = ServerOverride is null ? $"https://{TenantName}.b2clogin.com/tfp/" : $"{ServerOverride}tfp/";
            UserAccessScope = $"https://{Tenant}/{ClientID}/access_as_user";
            UserNameFormat = "{0}@" + Tenant;
            PasswordFormat = "Pin:{0}";

            _baseAddressUri = new Lazy<Uri>(() =>
            {
                return new Uri(ClientApiUrl);
            });

            _subscriptionApiUri = new Lazy<Uri>(() =>
            {
                return new Uri(ClientApiUrl);
            });
            _projectApiUri = new Lazy<Uri>(() =>
            {
                return new Uri(ClientApiUrl);
            });
            _deviceStatusApiUri = new Lazy<Uri>(() =>
            {
                return new Uri(ProjectApiUri, "signalR");
            });
        }

        #endregion

        #region ISettings Implementation

        private string ClientApiUrl
        {
            get
            {
                // The override wins over the DNS lookup. It is checked only while ServerUrl is
                // still null.
                ServerUrl ??= ServerOverride;
                if (ServerUrl == null)
                {
                    try
                    {
                        // This lookup blocks, and it runs on the first read of any of the URI
                        // properties. It uses the canonical host name it gets back.
                        System.Net.IPHostEntry entry = System.Net.Dns.GetHostEntry("api.backend.example");
                        ServerUrl = $"https://{entry.HostName}/";
                    }
                    catch (Exception)
                    {
                        ServerUrl = "https://api.backend.example/";
                    }
                }

                return ServerUrl;
            }
        }

        // Base URI
        private readonly Lazy<Uri> _baseAddressUri;
        public Uri BaseAddressUri => _baseAddressUri.Value;

        // Service URIs
        private readonly Lazy<Uri> _subscriptionApiUri;
        public Uri SubscriptionApiUri => _subscriptionApiUri.Value;

        private readonly Lazy<Uri> _projectApiUri;
        public Uri ProjectApiUri => _projectApiUri.Value;

        private readonly Lazy<Uri> _deviceStatusApiUri;
        public Uri DeviceStatusApiUri => _deviceStatusApiUri.Value;

        public string ClientID { get; }

        public string SignUpSignInPolicy { get; }

        public string Tenant { get; }

        public string AuthorityUrl { get; }

        public string Authority => AuthorityUrl + Tenant + "/" + SignUpSignInPolicy;

        public string UserAccessScope { get; }

        public string UserNameFormat { get; }

        public string PasswordFormat { get; }

        #endregion
    }
}
