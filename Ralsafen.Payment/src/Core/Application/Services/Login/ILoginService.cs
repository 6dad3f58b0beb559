/*
 * Logs a user in, optionally forced, and fetches a refresh token for a User.
 */
using Ralsafen.Payment.Data.Entities;
using System.Threading.Tasks;

namespace Ralsafen.Payment.Core.Application.Services.Login
{
    public interface ILoginService
    {
        public Task<string> GetRefreshTokenAsync(User user);
        public Task<User> LoginAsync(bool forceLogin);
    }
}
