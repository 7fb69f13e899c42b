/*
 * Carries the user name and phone number that request a subscription.
 */
namespace AlveNia.Core.Model.Accounts
{
    public class SubscriptionRequest
    {
        public string UserName { get; set; }
        public string PhoneNumber { get; set; }
    }
}
