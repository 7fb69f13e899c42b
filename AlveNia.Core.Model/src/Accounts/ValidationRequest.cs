/*
 * Pairs a subscription id with a PIN as one validation payload.
 */
namespace AlveNia.Core.Model.Accounts
{
    public class ValidationRequest
    {
        public string SubscriptionId { get; set; }
        public string Pin { get; set; }
    }
}
