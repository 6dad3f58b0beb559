/*
 * Abstracts the link to a TransactionSystems terminal. Beside starting, it exposes explicit
 * session steps: BeginTransaction and EndTransaction, SendCommandAsync for a serialized command
 * stream with its options, and ProcessUnknownDataAsync for other incoming data.
 */
using Ralsafen.POS.TransactionSystems.Tcp;

namespace Ralsafen.POS.TransactionSystems;

public interface ITransportProvider : IDisposable
{
    public bool IsConnected { get; }

    public ValueTask ProcessUnknownDataAsync(CancellationToken cancellationToken = default);

    public ValueTask<ProtocolResponseMessage> BeginTransaction(CancellationToken cancellationToken = default);

    public ValueTask<bool> EndTransaction(CancellationToken cancellationToken = default);

    public ValueTask<ProtocolResponseMessage> SendCommandAsync(Stream memory, SendCommandOptions options,
        CancellationToken cancellationToken = default);

    public ValueTask StartAsync(CancellationToken cancellationToken = default);
}
