/*
 * Changes device rows, each call using its own context from the factory. Setting the cashier and
 * removing run as single set-based statements by id without loading the device, and they affect
 * nothing when no row matches. SaveAsync inserts or fully updates a passed device entity.
 */
using Ralsafen.Payment.Data;
using Ralsafen.Payment.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace Ralsafen.Payment.Core.Application.Queries.Devices;

public class DevicesCommandService : IDevicesCommandService
{
    private readonly IDbContextFactory<PaymentDatabaseContext> _factory;

    public DevicesCommandService(IDbContextFactory<PaymentDatabaseContext> factory)
    {
        _factory = factory;
    }

    public async Task SetCurrentCashierAsync(int id, string cashier, CancellationToken cancellationToken = default)
    {
        await using var db = await _factory
            .CreateDbContextAsync(cancellationToken);

        await db.Devices
            .Where(x => x.Id == id)
            .ExecuteUpdateAsync(x => x.SetProperty(p => p.CurrentCashier, cashier), cancellationToken);
    }

    public async Task RemoveAsync(int id, CancellationToken cancellationToken = default)
    {
        await using var db = await _factory
            .CreateDbContextAsync(cancellationToken);

        await db.Devices.Where(x => x.Id == id)
            .ExecuteDeleteAsync(cancellationToken);
    }

    public async Task<Device> SaveAsync(Device device, CancellationToken cancellationToken = default)
    {
        await using var db = await _factory.CreateDbContextAsync(cancellationToken);

        // An Id of zero means the device has not been stored yet, so it is inserted. Otherwise
        // Update marks every property modified, and all columns are overwritten with the passed
        // values.
        if (device.Id == 0)
        {
            db.Devices.Add(device);
        }
        else
        {
            db.Devices.Update(device);
        }

        await db.SaveChangesAsync(cancellationToken);
        return device;
    }
}
