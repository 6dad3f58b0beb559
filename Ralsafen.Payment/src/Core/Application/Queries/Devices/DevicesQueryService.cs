/*
 * Reads devices not marked deleted, each call through a fresh context without change tracking;
 * every public query hands ListAsync a filter that it applies after the Del check.
 */
using Ralsafen.Payment.Data;

namespace Ralsafen.Payment.Core.Application.Queries.Devices;

/// <summary>
/// Devices not marked Del. Printer types from 300 on are card terminals, the others fiscal devices,
/// as Device.ProviderType reckons.
/// </summary>
public class DevicesQueryService(IDbContextFactory<PaymentDatabaseContext> factory) : IDevicesQueryService
{
    private async Task<List<Device>> ListAsync(Func<IQueryable<Device>, IQueryable<Device>> filter, CancellationToken cancellationToken)
    {
        await using var db = await factory.CreateDbContextAsync(cancellationToken);
        // The filter runs in the database before ToListAsync; the context is disposed on return,
        // so the entities come back detached.
        return await filter(db.Devices.AsNoTracking().Where(x => !x.Del)).ToListAsync(cancellationToken);
    }

    public Task<List<Device>> GetAllAsync(CancellationToken cancellationToken = default)
        => ListAsync(x => x, cancellationToken);

    public Task<List<Device>> GetRroAsync(CancellationToken cancellationToken = default)
        => ListAsync(q => q.Where(x => (int)x.PrinterType < 300), cancellationToken);

    public Task<List<Device>> GetPosTerminalsAsync(CancellationToken cancellationToken = default)
        => ListAsync(q => q.Where(x => (int)x.PrinterType >= 300), cancellationToken);

    /// <summary>
    /// Gives null when no row matches or the match is marked Del; both overloads load a list and
    /// take its first entry.
    /// </summary>
    public async Task<Device?> GetByIdAsync(int id, CancellationToken cancellationToken = default)
        => (await ListAsync(q => q.Where(x => x.Id == id), cancellationToken)).FirstOrDefault();

    public async Task<Device?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
        => (await ListAsync(q => q.Where(x => x.UniqId == id), cancellationToken)).FirstOrDefault();
}
