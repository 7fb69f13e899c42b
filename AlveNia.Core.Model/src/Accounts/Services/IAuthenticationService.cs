/*
 * Contract for phone-number-and-PIN login, logout and token access, with properties reporting
 * sign-in state and the current user id.
 */
using System;
using System.Threading.Tasks;

namespace AlveNia.Core.Model.Accounts.Services
{
    public interface IAuthenticationService
    {
        Task<Boolean> LoginAsync(String phoneNumber, String pin);
        Task<Boolean> Logout();

        Boolean IsAuthenticated { get; }
        String CurrentUserId { get; }

        Task<string> GetTokenAsync();
        Task<Boolean> TryRestoreTokenAsync();
    }
}
