using Ralsafen.Payment.Core.Application;

namespace Ralsafen.Pay.Services.HostedServices.PosHost;

/// <summary>
/// The answer to the server's Invoke: the terminal's result for that device.
/// </summary>
public record PosTransactionResult(PosTerminalOperationResult Result, Guid DeviceId);

/// <summary>
/// Allow is false when an operation for the booking is already running; the token is cancelled by
/// Cancel or CancelAll.
/// </summary>
public record PosTerminalOperation(bool Allow, CancellationToken CancellationToken);

/// <summary>
/// Keeps one running card operation per booking and lets the server or a lost connection cancel it.
/// </summary>
public class PosTerminalOperationBroker
{
    private readonly Dictionary<int, CancellationTokenSource> _running = [];

    public Task<PosTerminalOperation> Begin(int bookingId)
    {
        lock (_running)
        {
            if (_running.ContainsKey(bookingId))
                return Task.FromResult(new PosTerminalOperation(false, CancellationToken.None));
            var source = new CancellationTokenSource();
            _running[bookingId] = source;
            return Task.FromResult(new PosTerminalOperation(true, source.Token));
        }
    }

    public void Finish(int bookingId)
    {
        lock (_running)
        {
            if (_running.Remove(bookingId, out var source))
                source.Dispose();
        }
    }

    public void Cancel(int bookingId)
    {
        lock (_running)
        {
            if (_running.TryGetValue(bookingId, out var source))
                source.Cancel();
        }
    }

    public void CancelAll()
    {
        lock (_running)
        {
            foreach (var source in _running.Values)
                source.Cancel();
        }
    }
}
