using Ralsafen.Payment.Data;

namespace Ralsafen.Payment.Core.Application.Modules.Settings;

/// <summary>
/// The configuration row, which exists from the database's creation.
/// </summary>
public class SettingQueryService(IDbContextFactory<PaymentDatabaseContext> factory) : ISettingQueryService
{
    public async Task<Configuration?> GetAsync(CancellationToken cancellationToken = default)
    {
        await using var db = await factory.CreateDbContextAsync(cancellationToken);
        return await db.Configurations.AsNoTracking().OrderBy(x => x.Id).FirstOrDefaultAsync(cancellationToken);
    }
}

/// <summary>
/// Stores the booking server's address and the language on the configuration row.
/// </summary>
public class SettingsCommandService(IDbContextFactory<PaymentDatabaseContext> factory) : ISettingsCommandService
{
    public async Task SaveSettingsAsync(string uri, string language, CancellationToken cancellationToken = default)
    {
        await using var db = await factory.CreateDbContextAsync(cancellationToken);
        var configuration = await db.Configurations.OrderBy(x => x.Id).FirstAsync(cancellationToken);
        configuration.Host = string.IsNullOrEmpty(uri) ? null : new Uri(uri);
        configuration.Language = language;
        await db.SaveChangesAsync(cancellationToken);
    }
}
