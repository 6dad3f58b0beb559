/*
 * Declares asynchronous create, list, lookup-by-login and update operations for users.
 */
using Ralsafen.Payment.Data.Entities;

namespace Ralsafen.Payment.Data.DataAccess.UserStore;

public interface IUserStore
{
    Task CreateAsync(User user);
    Task<List<User>> GetAllAsync();
    Task<User?> GetUserAsync(string login);
    Task UpdateAsync(User user);
}
