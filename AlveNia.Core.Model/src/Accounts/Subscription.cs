/*
 * Holds a subscription's id, phone number and user name, plus confirmed and active flags.
 */
namespace AlveNia.Core.Model.Accounts
{
    public class Subscription
    {
        public string Id { get; set; }
        public string PhoneNumber { get; set; }
        public string UserName { get; set; }
        public bool IsConfirmed { get; set; }
        public bool IsActive { get; set; }
    }
}
