/*
 * Writes Device records: saving returns the stored Device, removal takes an id, and a cashier name
 * can be set on the device with a given id.
 */
using Ralsafen.Payment.Data;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Services;
using Microsoft.EntityFrameworkCore;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.Payment.Core.Application.Queries.Devices
{
    public interface IDevicesCommandService
    {
        Task RemoveAsync(int id, CancellationToken cancellationToken = default);
        Task<Device> SaveAsync(Device device, CancellationToken cancellationToken = default);
        Task SetCurrentCashierAsync(int id, string cashier, CancellationToken cancellationToken = default);
    }
}
