/*
 * Commands for a POS terminal: run a transaction command, force-cancel one, or start a terminal by
 * integer id, each with an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.Payment.Core.Application
{
    public interface IPosTerminalCommands
    {
        Task<PosTerminalOperationResult> ExecuteAsync(PosTransactionCommand command, CancellationToken cancellationToken = default);
        Task<bool> ForceCancelAsync(PosCancelCommand command, CancellationToken cancellationToken = default);
        Task<bool> StartAsync(int id, CancellationToken cancellationToken = default);
    }
}
