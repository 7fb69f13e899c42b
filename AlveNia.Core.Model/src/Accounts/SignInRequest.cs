/*
 * Carries a phone number and PIN together as one sign-in payload.
 */
namespace AlveNia.Core.Model.Accounts
{
    public class SignInRequest
    {
        public string PhoneNumber { get; set; }
        public string Pin { get; set; }
    }
}
