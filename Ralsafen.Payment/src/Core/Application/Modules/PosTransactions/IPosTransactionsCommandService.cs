/*
 * Manages PosTransaction records tied to payment tasks: created for a task and device, updated
 * from a TerminalResponse, and removed. GetIfAlreadyProcessedAsync may return null, which lets
 * callers look for an earlier transaction for the same task before creating one.
 */
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Ralsafen.POS;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.Payment.Core.Application.Modules.PosTransactions
{
    public interface IPosTransactionsCommandService
    {
        Task<PosTransaction> CreateAsync(PaymentTask task, Device device, CancellationToken cancellationToken = default);
        Task<PosTransaction?> GetIfAlreadyProcessedAsync(PaymentTask task, CancellationToken cancellationToken = default);
        Task RemoveAsync(PosTransaction transaction, CancellationToken cancellationToken = default);
        Task<PosTransaction> UpdateAsync(PosTransaction transaction, TerminalResponse terminalResponse, CancellationToken cancellationToken = default);
    }
}
