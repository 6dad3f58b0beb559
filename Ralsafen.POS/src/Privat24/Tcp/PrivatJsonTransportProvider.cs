/*
 * Speaks the terminal's JSON protocol over the Stream that a derived class supplies, through one
 * Privat24MessagePipe kept for the provider's lifetime. ConnectAsync starts the pipe loops under a
 * new cancellation source, and Close cancels them; derived classes open the stream before calling
 * ConnectAsync. Each request method holds _messageListenerSemapthoer for its whole send-and-wait
 * exchange, while WriteAsync holds _readWriteSemapthoer only while queuing. Replies are matched by
 * method name, and replies with any other method are read and discarded.
 */
using System.Text;

namespace Ralsafen.POS.Privat24.Tcp;

public abstract class PrivatJsonTransportProvider: BaseTransportProvider
{
    /// <summary>
    /// Each frame already ends in a zero byte, so MessageSenderWriter sends it unchanged.
    /// </summary>
    private static readonly byte[] _firstPing =
        Encoding.UTF8.GetBytes("\0{\"method\":\"PingDevice\",\"step\":0}\0");

    private static readonly byte[] _interruptMessage =
        Encoding.UTF8.GetBytes(
            "{\"method\":\"ServiceMessage\",\"step\":0,\"params\":{\"msgType\":\"interrupt\"}}\0");

    private static readonly byte[] _identity =
        Encoding.UTF8.GetBytes(
            "{\"method\":\"ServiceMessage\",\"step\":0,\"params\":{\"msgType\":\"identify\"}}\0");

    protected readonly SemaphoreSlim _readWriteSemapthoer = new(1, 1);
    /// <summary>
    /// Taken before _readWriteSemapthoer and never inside it, since WriteAsync does not take this
    /// one.
    /// </summary>
    protected readonly SemaphoreSlim _messageListenerSemapthoer = new(1, 1);
    /// <summary>
    /// Its reply channel survives reconnects, so replies from an earlier connection can still be
    /// queued.
    /// </summary>
    private readonly Privat24MessagePipe _privat24MessagePipe = new();
    private CancellationTokenSource _cancellationTokenSource;
    private Task _listener;

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (disposing)
        {
            _readWriteSemapthoer.Dispose();
            _messageListenerSemapthoer.Dispose();
            if (_cancellationTokenSource is { } cts)
            {
                cts.Cancel();
                cts.Dispose();
            }
        }
    }

    /// <summary>
    /// The previous loops are cancelled before new ones start. The returned task is already
    /// complete, while the loops keep running in _listener.
    /// </summary>
    protected Task ConnectAsync()
    {
        // Cancel for listener
        if (Interlocked.Exchange(ref _cancellationTokenSource, new CancellationTokenSource()) is { } cts)
        {
            cts.Cancel();
            cts.Dispose();
        }

        // With no stream the token source is still replaced, but no loops start.
        if (Stream is null)
        {
            return Task.CompletedTask;
        }

        _listener = _privat24MessagePipe.Start(Stream, _cancellationTokenSource.Token);

        return Task.CompletedTask;
    }

    protected virtual void Close()
    {
        //Cancel for listener
        if (Interlocked.Exchange(ref _cancellationTokenSource, null) is { } cts)
        {
            cts.Cancel();
            cts.Dispose();
        }

        // Only the reference is dropped; the loops end through the cancelled token.
        _listener = null;
    }

    /// <summary>
    /// Discards non-matching replies. For example, when waiting for PingDevice, a ServiceMessage
    /// reply that arrives first is read and lost. Cancellation surfaces as an exception from the
    /// wait.
    /// </summary>
    public async ValueTask<Privat24TransactionMessageResult> TryReadMessageAsync(
        Privat24Method method,
        CancellationToken cancellationToken
    )
    {
        Privat24TransactionMessageResult data;
        do
        {
            data = await TryReadMessageAsync(cancellationToken)
                .ConfigureAwait(false);

            if (data == null)
            {
                return null;
            }
        } while (data.Method != method);

        return data;
    }

    private async ValueTask<Privat24TransactionMessageResult> TryReadMessageAsync(
        CancellationToken cancellationToken
    )
    {
        if (await _privat24MessagePipe.MessageChannel.WaitToReadAsync(cancellationToken))
        {
            // The item can be gone if another caller read it after the wait, so this falls back to
            // an awaited read.
            if (_privat24MessagePipe.MessageChannel.TryRead(out var item))
            {
                return item;
            }

            return await _privat24MessagePipe.MessageChannel.ReadAsync(cancellationToken);
        }

        return null;
    }

    /// <summary>
    /// Does nothing when there is no stream, and otherwise only queues; sending happens in the
    /// pipe.
    /// </summary>
    protected async ValueTask WriteAsync(byte[] message, CancellationToken cancellationToken = default)
    {
        if (Stream is null)
        {
            return;
        }

        await _readWriteSemapthoer.WaitAsync(cancellationToken)
            .ConfigureAwait(false);
        try
        {
            await _privat24MessagePipe.SendMessageAsync(message, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _readWriteSemapthoer.Release();
        }
    }

    protected async ValueTask WriteAsync(Privat24TransactionMessage message, CancellationToken cancellationToken = default)
    {
        if (Stream is null)
        {
            return;
        }

        await _readWriteSemapthoer.WaitAsync(cancellationToken)
            .ConfigureAwait(false);
        try
        {
            await _privat24MessagePipe.SendMessageAsync(message, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _readWriteSemapthoer.Release();
        }
    }

    protected async ValueTask<Privat24TransactionMessageResult> PingAsync(CancellationToken cancellationToken = default)
    {
        if (Stream is null)
        {
            return null;
        }

        // The caller's token applies to this wait as well as to the exchange.
        await _messageListenerSemapthoer.WaitAsync(cancellationToken)
            .ConfigureAwait(false);
        try
        {
            await WriteAsync(_firstPing, cancellationToken).ConfigureAwait(false);
            return await TryReadMessageAsync(Privat24Method.PingDevice, cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            _messageListenerSemapthoer.Release();
        }
    }

    protected async ValueTask<Privat24TransactionMessageResult> GetIdentityAsync(CancellationToken cancellationToken = default)
    {
        if (Stream is null)
        {
            return null;
        }

        await _messageListenerSemapthoer.WaitAsync(cancellationToken)
            .ConfigureAwait(false);
        try
        {
            await WriteAsync(_identity, cancellationToken).ConfigureAwait(false);
            return await TryReadMessageAsync(Privat24Method.ServiceMessage, cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            _messageListenerSemapthoer.Release();
        }
    }

    /// <summary>
    /// The semaphore wait takes no token, so this waits for any running exchange to finish first.
    /// </summary>
    public async ValueTask InterruptAsync()
    {
        if (Stream is null)
        {
            return;
        }

        await _messageListenerSemapthoer.WaitAsync()
            .ConfigureAwait(false);
        try
        {
            await WriteAsync(_interruptMessage).ConfigureAwait(false);
            // Waits at most 30 seconds for a service message and swallows every error, so a
            // terminal that does not answer does not hold the listener semaphore for good.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            await TryReadMessageAsync(Privat24Method.ServiceMessage, timeout.Token)
                .ConfigureAwait(false);
        }
        catch (Exception)
        {
        }
        finally
        {
            _messageListenerSemapthoer.Release();
        }
    }

    public async ValueTask<Privat24TransactionMessageResult> ExecuteAsync(
        Privat24TransactionMessage data,
        CancellationToken cancellationToken = default)
    {
        if (Stream is null)
        {
            return null;
        }

        // The wait ignores cancellationToken, which applies only after the semaphore is entered.
        await _messageListenerSemapthoer.WaitAsync()
            .ConfigureAwait(false);
        try
        {
            // A reply left over from an earlier, cancelled request is dropped so that it is not
            // taken for this request's reply.
            while (_privat24MessagePipe.MessageChannel.TryRead(out _))
            {
            }
            await WriteAsync(data, cancellationToken).ConfigureAwait(false);

            // Returns the first reply whose method equals the request's method.
            return await TryReadMessageAsync(data.Method, cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            _messageListenerSemapthoer.Release();
        }
    }
}
