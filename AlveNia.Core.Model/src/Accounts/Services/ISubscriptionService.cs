/*
 * Contract for managing subscriptions: creating one, looking it up by id or phone number,
 * validating a challenge, updating local data, unsubscribing and resetting a PIN.
 */
using System;
using System.Threading.Tasks;

namespace AlveNia.Core.Model.Accounts.Services
{
    public interface ISubscriptionService
    {
        /// <summary>
        /// Sign-in returns its result synchronously, unlike most members here, which return tasks.
        /// </summary>
        bool SignIn(SignInRequest signInRequest);
        Task<String> CreateNewSubscription(SubscriptionRequest subscriptionRequest);
        Task<Subscription> GetSubscription(String subId);
        Task<Subscription> GetSubscriptionByPhoneNumber(String phoneNumber);
        Task<String> ValidateSubscriptionChallenge(ValidationRequest validationRequest);
        
        void UpdateSubscriptionLocalData(Subscription subscription, string subPath);

        Task<bool> UnsubscribeUser(string phoneNumber);

        Task<bool> ResetPINCode(string phoneNumber);

    }
}
