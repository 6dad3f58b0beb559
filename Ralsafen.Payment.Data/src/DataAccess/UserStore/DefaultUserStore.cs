/*
 * Reads and writes User rows. Each call creates and disposes its own PaymentDatabaseContext from
 * the factory, so no tracked state carries over between calls. Reads use AsNoTracking, so the
 * users they return are detached and edits to them reach the database only through UpdateAsync.
 */
using Ralsafen.Payment.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace Ralsafen.Payment.Data.DataAccess.UserStore;

public class DefaultUserStore : IUserStore
{
    private readonly IDbContextFactory<PaymentDatabaseContext> _factory;

    public DefaultUserStore(IDbContextFactory<PaymentDatabaseContext> factory)
    {
        _factory = factory;
    }

    public async Task<List<User>> GetAllAsync()
    {
        await using var context = _factory.CreateDbContext();
        return await context.Users.AsNoTracking().ToListAsync();
    }

    /// <summary>
    /// A null or empty login returns null without opening a context.
    /// </summary>
    public async Task<User?> GetUserAsync(string login)
    {
        if (string.IsNullOrEmpty(login))
            return null;

        await using var context = _factory.CreateDbContext();
        return await context.Users.AsNoTracking().FirstOrDefaultAsync(x => x.Login == login);
    }

    public async Task CreateAsync(User user)
    {
        // A null user is ignored without error.
        if (user == null) return;
        await using var context = _factory.CreateDbContext();
        context.Add(user);
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Loads the stored row by Id and copies only AccessToken, AccessTokenExpiration and
    /// RefreshToken onto it. Other changes on the passed user are not saved.
    /// </summary>
    public async Task UpdateAsync(User user)
    {
        if (user == null) return;
        await using var context = _factory.CreateDbContext();
        var u = await context.Users.FindAsync(user.Id);
        u!.AccessToken = user.AccessToken;
        u.AccessTokenExpiration = user.AccessTokenExpiration;
        u.RefreshToken = user.RefreshToken;
        await context.SaveChangesAsync();
    }
}
