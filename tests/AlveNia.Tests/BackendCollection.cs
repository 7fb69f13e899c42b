using AlveNia.Core.Model.Accounts;
using AlveNia.Core.Model.Accounts.Services;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlveNia.Tests;

/// <summary>
/// The tests that run the app or the backend stand-in; each class gets a backend of its own.
/// </summary>
[CollectionDefinition(Name)]
public class BackendCollection
{
    public const string Name = "backend";

    public static string NewPhone() => "+3370" + Random.Shared.Next(1000000, 9999999);

    /// <summary>
    /// Registers a new subscriber, confirms the PIN and signs in through the app's services.
    /// </summary>
    public static async Task<string> SignedInSubscriber(IServiceProvider services, BackendFixture backend)
    {
        var subscriptions = services.GetRequiredService<ISubscriptionService>();
        var phone = NewPhone();
        var id = await subscriptions.CreateNewSubscription(new SubscriptionRequest { UserName = "Test User", PhoneNumber = phone });
        var pin = backend.LastPin(phone);
        await subscriptions.ValidateSubscriptionChallenge(new ValidationRequest { SubscriptionId = id, Pin = pin });
        await services.GetRequiredService<IAuthenticationService>().LoginAsync(phone, pin);
        return phone;
    }
}
