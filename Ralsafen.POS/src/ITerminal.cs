/*
 * Declares the common contract for a payment terminal of any protocol. It covers starting the
 * connection, sale, refund, in-day cancel, forced cancel by session number, reading the terminal
 * id and checking the device, all asynchronous and cancellable. TerminalFactory creates instances,
 * and each one is released through either synchronous or asynchronous disposal.
 */
using Ralsafen.POS.Privat24.Tcp;
using Ralsafen.POS.TransactionSystems;
using Microsoft.Extensions.Logging;

namespace Ralsafen.POS;

public interface ITerminal : IDisposable, IAsyncDisposable
{
    public Guid Id { get; }
    public bool IsConnected { get; }
    public bool CanForceCancel { get; }
    public TerminalState State { get; }
    public ValueTask StartAsync(CancellationToken cancellationToken = default);
    public Task<TerminalResponse> SaleAsync(SaleCommand command, CancellationToken cancellationToken = default);
    public Task<TerminalResponse> RefundAsync(RefundCommand command, CancellationToken cancellationToken = default);
    public Task<TerminalResponse> CancelAsync(CancelOperationWithinDay command, CancellationToken cancellationToken = default);
    public ValueTask<TerminalResponse> ForceCancelAsync(string sessionNumber, CancellationToken cancellationToken = default);
    public Task<string> GetTerminalIdAsync(CancellationToken cancellationToken = default);
    public ValueTask<bool> CheckDeviceAsync(CancellationToken cancellationToken = default);
}
