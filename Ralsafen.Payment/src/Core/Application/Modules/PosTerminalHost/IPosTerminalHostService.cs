/*
 * Asynchronously fetches the PosTerminalHost description, with optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.Payment.Core.Application.Modules.PosTerminalHost
{
    public interface IPosTerminalHostService
    {
        Task<PosTerminalHost> GetHostAsync(CancellationToken cancellationToken = default);
    }
}
