/*
 * Read-only configuration contract: base URIs for the subscription, project and device-status
 * APIs, plus identity settings such as tenant, client id, authority, policy, access scope and
 * credential formats.
 */
using System;

namespace AlveNia.Core.Model
{
    public interface ISettings
    {
        public Uri SubscriptionApiUri { get; }
        public Uri ProjectApiUri { get;  }
        public Uri DeviceStatusApiUri { get; }

        public string Tenant { get;  }
        public string ClientID { get;  }
        public string AuthorityUrl { get; }
        public string Authority { get; }
        public string SignUpSignInPolicy { get;  }

        public string UserAccessScope { get;}
        public string UserNameFormat { get; }
        public string PasswordFormat { get; }
    }
}
