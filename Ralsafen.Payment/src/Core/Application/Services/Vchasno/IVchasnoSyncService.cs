/*
 * Declares a single parameterless asynchronous synchronization operation that yields no result.
 */
using System.Threading.Tasks;

namespace Ralsafen.Payment.Core.Application.Services.Vchasno;

public interface IVchasnoSyncService
{
    Task SyncAsync();
}
