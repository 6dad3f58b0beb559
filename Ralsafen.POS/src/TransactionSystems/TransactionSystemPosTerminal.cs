/*
 * Drives payment operations on a terminal through a transport, running each one as a locked
 * exchange. The exchange makes sure the link is started, takes the single-slot semaphore and
 * drains stray bytes. It then opens a transaction with a handshake whose reply supplies the
 * session number, sends the operation frame built with that number, and always closes with an
 * end-of-transaction frame. The factories pick a TCP or serial transport, while this class only
 * orders the calls. ExecuteAsync adds recovery: when the handshake reply carries an operation code
 * other than "?" together with a session number, that session is force-cancelled and, if the
 * terminal accepts, the operation runs once more.
 */
using System;
using System.Buffers;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Ralsafen.POS.TransactionSystems.Serial;
using Ralsafen.POS.TransactionSystems.Tcp;
using Microsoft.Extensions.Logging.Abstractions;

namespace Ralsafen.POS.TransactionSystems
{
    /// <summary>
    /// Клієнт для протоколу POS терміналів
    /// </summary>
    public class TransactionSystemPosTerminal : ITerminal, IDisposable, IAsyncDisposable, ITerminalStaticFactory
    {
        /// <summary>
        /// Owns the line: framing, acknowledgements and read timeouts all happen inside the
        /// transport, and Dispose disposes it.
        /// </summary>
        private readonly ITransportProvider _transportProvider;
        private readonly ILogger<TransactionSystemPosTerminal> _logger;
        /// <summary>
        /// Held as int so that Interlocked.Exchange can write it; State casts it back to
        /// TerminalState.
        /// </summary>
        private int _state;
        public bool IsConnected => _transportProvider.IsConnected;

        public TerminalState State => (TerminalState)_state;
        public bool CanForceCancel => true;
        public Guid Id { get; }

        /// <summary>
        /// Single-slot lock that serialises StartAsync, every command exchange and disposal, so
        /// only one frame sequence is on the line at a time; SemaphoreSlim is not reentrant, which
        /// fixes the order of steps in ExecuteCoreAsync.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Only stores its arguments; no connection is made until StartAsync or the first command.
        /// </summary>
        public TransactionSystemPosTerminal(Guid id, ITransportProvider transportProvider,
            ILogger<TransactionSystemPosTerminal> logger)
        {
            Id = id;
            _transportProvider = transportProvider;
            _logger = logger;
        }

        private void SetState(TerminalState state)
        {
            Interlocked.Exchange(ref _state, (int)state);
        }

        /// <summary>
        /// Фабричний метод для створення клієнта через TCP IP
        /// </summary>
        /// <param name="ipAddres">ip адресса</param>
        /// <param name="port">порт</param>
        /// <param name="loggerFactory">Фабрика для створення логеру</param>
        /// <returns></returns>
        public static ITerminal CreateTcp(Guid id, string ipAddres, int port, ILoggerFactory loggerFactory)
        {
            return new TransactionSystemPosTerminal(id, new TcpTransportProvider(ipAddres, port),
                loggerFactory.CreateLogger<TransactionSystemPosTerminal>());
        }

        /// <summary>
        /// Фабричний метод для створення клієнта через послідовний порт
        /// </summary>
        /// <param name="comPortName">Назва порту Наприклад COM3</param>
        /// <param name="baudRate">швидкість в бодах</param>
        /// <param name="loggerFactory">Фабрика для створення логеру</param>
        /// <returns></returns>
        public static ITerminal CreateSerial(Guid id, string comPortName, int baudRate, ILoggerFactory loggerFactory)
        {
            return new TransactionSystemPosTerminal(id, new SerialTransportProvider(comPortName, baudRate),
                loggerFactory.CreateLogger<TransactionSystemPosTerminal>());
        }


        /// <summary>
        /// Opens the transport under a 30 second limit combined with the caller's token. Errors
        /// from the transport are logged and swallowed and the state is left unchanged, so callers
        /// see them only through IsConnected. A timeout or cancellation while waiting for the
        /// semaphore does escape, because that wait sits outside the inner catch.
        /// </summary>
        public async ValueTask StartAsync(CancellationToken cancellationToken = default)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(TimeSpan.FromSeconds(30));

            try
            {
                await _semaphoreSlim.WaitAsync(cts.Token).ConfigureAwait(false);
                try
                {
                    await _transportProvider.StartAsync(cts.Token).ConfigureAwait(false);
                    // Reached only when the transport started without throwing.
                    SetState(TerminalState.Started);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "OnStart");
                }
                finally
                {
                    _semaphoreSlim.Release();
                }
            }
            finally
            {
                cts?.Dispose();
            }
        }


        public async Task<bool> VerifyAsync(CancellationToken cancellationToken = default)
        {
            // True only when a full terminal-id exchange returns a non-null id list; a missing
            // handshake session or a missing result frame both give false, while exceptions
            // propagate.
            return await GetTerminalIdAsync(cancellationToken).ConfigureAwait(false) != null;
        }

        public async Task<TerminalResponse?> RefundAsync(RefundCommand command,
            CancellationToken cancellationToken = default)
        {
            return await ExecuteAsync(async (message, ctn) =>
                {
                    // The ! is safe here and in the other commands: ExecuteCoreAsync returns
                    // before calling the lambda when the handshake reply has no SessionNumber.
                    await using var ms = TerminalMessageBuilder
                        .Create(TerminalDataTypes.STX)
                        .WithSessionNumber(message.SessionNumber!.Value)
                        .WithOperation(TerminalOperation.Refund)
                        .WithRrn(command.Rrn)
                        .WithAmount(command.Amount)
                        .WithCurrencyCode(command.CurrencyCode)
                        .Build();
                    // Both flags are set, so the transport waits for the terminal's ACK, then
                    // reads the result frame and the trailing EOT; a null result becomes a null
                    // response rather than an exception.
                    var response = await _transportProvider.SendCommandAsync(ms, new SendCommandOptions(true, true),
                        ctn).ConfigureAwait(false);
                    if (response == null)
                    {
                        return null;
                    }

                    return new TerminalResponse(response);
                },
                cancellationToken).ConfigureAwait(false);
        }

        public async Task<bool> CloseDayAsync(CancellationToken cancellationToken = default)
        {
            return await ExecuteAsync(async (message, ctn) =>
                {
                    await using var ms = TerminalMessageBuilder
                        .Create(TerminalDataTypes.STX)
                        .WithSessionNumber(message.SessionNumber!.Value)
                        .WithOperation(TerminalOperation.DayClose)
                        .Build();
                    var response = await _transportProvider.SendCommandAsync(ms, new SendCommandOptions(true, true),
                        ctn).ConfigureAwait(false);
                    // False covers three cases: no handshake session (ExecuteAsync then yields
                    // default(bool)), no result frame, and a result that is not OK.
                    return response?.IsOk() ?? false;
                },
                cancellationToken).ConfigureAwait(false);
        }

        public async Task<string?> GetTerminalIdAsync(CancellationToken cancellationToken = default)
        {
            return await ExecuteAsync(async (message, ctn) =>
                {
                    await using var ms = TerminalMessageBuilder
                        .Create(TerminalDataTypes.STX)
                        .WithSessionNumber(message.SessionNumber!.Value)
                        .WithOperation(TerminalOperation.RequestTerminalId)
                        .Build();
                    var response = await _transportProvider.SendCommandAsync(ms, new SendCommandOptions(true, true),
                        ctn).ConfigureAwait(false);
                    // Null when no result frame came back, which is what VerifyAsync tests for.
                    return response?.TIdList;
                },
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Identifies the operation by RRN; the overload below uses the cheque number instead, and
        /// both send the Cancel operation code.
        /// </summary>
        public async Task<TerminalResponse?> CancelAsync(CancelOperation command,
            CancellationToken cancellationToken = default)
        {
            return await ExecuteAsync(async (message, ctn) =>
                {
                    await using var ms = TerminalMessageBuilder
                        .Create(TerminalDataTypes.STX)
                        .WithSessionNumber(message.SessionNumber!.Value)
                        .WithAmount(command.Amount)
                        .WithOperation(TerminalOperation.Cancel)
                        .WithRrn(command.Rrn)
                        .WithCurrencyCode(command.CurrencyCode)
                        .Build();
                    var response = await _transportProvider.SendCommandAsync(ms, new SendCommandOptions(true, true),
                        ctn).ConfigureAwait(false);
                    if (response == null)
                    {
                        return null;
                    }

                    return new TerminalResponse(response);
                },
                cancellationToken).ConfigureAwait(false);
        }

        public async Task<TerminalResponse?> CancelAsync(CancelOperationWithinDay command,
            CancellationToken cancellationToken = default)
        {
            return await ExecuteAsync(async (message, ctn) =>
                {
                    await using var ms = TerminalMessageBuilder
                        .Create(TerminalDataTypes.STX)
                        .WithSessionNumber(message.SessionNumber!.Value)
                        .WithAmount(command.Amount)
                        .WithOperation(TerminalOperation.Cancel)
                        .WithChequeNumber(command.ChequeNumber)
                        .WithCurrencyCode(command.CurrencyCode)
                        .Build();
                    var response = await _transportProvider.SendCommandAsync(ms, new SendCommandOptions(true, true),
                        ctn).ConfigureAwait(false);
                    if (response == null)
                    {
                        return null;
                    }

                    return new TerminalResponse(response);
                },
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// A sale frame carries only the session number, amount and currency.
        /// </summary>
        public async Task<TerminalResponse?> SaleAsync(SaleCommand command,
            CancellationToken cancellationToken = default)
        {
            return await ExecuteAsync(async (message, ctn) =>
                {
                    await using var ms = TerminalMessageBuilder
                        .Create(TerminalDataTypes.STX)
                        .WithSessionNumber(message.SessionNumber!.Value)
                        .WithAmount(command.Amount)
                        .WithOperation(TerminalOperation.Sale)
                        .WithCurrencyCode(command.CurrencyCode)
                        .Build();
                    var response = await _transportProvider.SendCommandAsync(ms, new SendCommandOptions(true, true),
                        ctn).ConfigureAwait(false);
                    if (response == null)
                    {
                        return null;
                    }

                    return new TerminalResponse(response);
                },
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Goes through ExecuteCoreAsync rather than ExecuteAsync, so an UnknownResultException
        /// raised while force-cancelling reaches the caller instead of starting another forced
        /// cancel, and ExecuteAsync's recovery cannot recurse.
        /// </summary>
        public async ValueTask<TerminalResponse?> ForceCancelAsync(string sessionNumber,
            CancellationToken cancellationToken = default)
        {
            return await ExecuteCoreAsync(async (message, ctn) =>
                {
                    // The frame carries two session numbers: the fresh one from this handshake and
                    // the one being cancelled, passed as a string.
                    await using var ms = TerminalMessageBuilder
                        .Create(TerminalDataTypes.STX)
                        .WithSessionNumber(message.SessionNumber!.Value)
                        .WithOriginalSessionNumber(sessionNumber)
                        .WithOperation(TerminalOperation.ForcedCancel)
                        .Build();
                    var response = await _transportProvider.SendCommandAsync(ms, new SendCommandOptions(true, true),
                        ctn).ConfigureAwait(false);
                    if (response == null)
                    {
                        return null;
                    }

                    return new TerminalResponse(response);
                },
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Opens a transaction through the transport's handshake. A reply whose Operation is "?" is
        /// returned as is. Any other operation with a session number throws UnknownResultException
        /// carrying that number, while one without a session number is returned and then turned
        /// away by the null check in ExecuteCoreAsync.
        /// </summary>
        private async ValueTask<ProtocolResponseMessage?> BeginTransaction(CancellationToken cancellationToken = default)
        {
            var message = await _transportProvider.BeginTransaction(cancellationToken).ConfigureAwait(false);
            if (message == null)
            {
                return null;
            }

            if (message.Operation != "?")
            {
                if (message.SessionNumber.HasValue)
                {
                    throw new UnknownResultException(message.SessionNumber.Value);
                }
            }

            return message;
        }

        /// <summary>
        /// Sends the end frame with no cancellation and swallows every error, so the finally block
        /// in ExecuteCoreAsync always goes on to release the semaphore, even after a broken or
        /// cancelled exchange.
        /// </summary>
        private async ValueTask EndTransaction()
        {
            try
            {
                await _transportProvider.EndTransaction(CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // ignored
            }
        }


        /// <summary>
        /// A failed start is logged inside StartAsync and not reported here, so the exchange that
        /// follows runs against the transport as it stands.
        /// </summary>
        private async ValueTask StartIfNotStartedAsync(CancellationToken cancellationToken = default)
        {
            if (_transportProvider.IsConnected)
            {
                return;
            }

            await StartAsync(cancellationToken);
        }


        /// <summary>
        /// Wraps ExecuteCoreAsync with one recovery attempt. By the time the catch runs, the failed
        /// exchange has already ended its transaction and released the semaphore in its finally
        /// block, so ForceCancelAsync can take the lock. Example: the handshake returns operation
        /// "X" with session 17, which gives UnknownResultException(17) and a forced cancel of "17"
        /// under CancellationToken.None, so the caller's token cannot abort it. If the reply
        /// IsSuccess, the code waits 2 s and runs func again; otherwise, or on a null reply, the
        /// original exception is rethrown.
        /// </summary>
        private async Task<T?> ExecuteAsync<T>(Func<ProtocolResponseMessage, CancellationToken, Task<T?>> func,
            CancellationToken cancellationToken = default)
        {
            try
            {
                return await ExecuteCoreAsync(func, cancellationToken).ConfigureAwait(false);
            }
            catch (UnknownResultException ex)
            {
                var cancelAccepted =
                    await ForceCancelAsync(ex.SessionNumber.ToString(), CancellationToken.None);
                if ((cancelAccepted?.IsSuccess) ?? false)
                {
                    // The pause ignores the caller's token. There is only this one retry, and its
                    // exceptions, including another UnknownResultException, reach the caller.
                    await Task.Delay(2000).ConfigureAwait(false);
                    // безпечно можемо виконати ще раз
                    return await ExecuteCoreAsync(func, cancellationToken).ConfigureAwait(false);
                }

                throw;
            }
        }

        /// <summary>
        /// Runs one locked exchange. When the handshake yields no message or no session number,
        /// default(T) is returned after the transaction is ended, so func only ever sees a message
        /// with SessionNumber set.
        /// </summary>
        private async Task<T?> ExecuteCoreAsync<T>(Func<ProtocolResponseMessage, CancellationToken, Task<T?>> func,
            CancellationToken cancellationToken = default)
        {
            // Must come before the semaphore wait: StartAsync takes the same semaphore, so calling
            // it while holding the lock would make the exchange wait on itself forever.
            await StartIfNotStartedAsync(cancellationToken).ConfigureAwait(false);
            await _semaphoreSlim.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                try
                {
                    SetState(TerminalState.Busy);
                    // Reads off any bytes already waiting, so leftovers from an earlier exchange
                    // are not taken for this handshake's ACK; a lone EOT frame among them gets an
                    // answer.
                    await _transportProvider.ProcessUnknownDataAsync(cancellationToken).ConfigureAwait(false);
                    var response = await BeginTransaction(cancellationToken).ConfigureAwait(false);
                    if (response == null || response.SessionNumber == null)
                    {
                        return default;
                    }

                    return await func(response, cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Drains with no token, so input that arrived during the cancelled exchange is
                    // cleared before the exception propagates.
                    await _transportProvider.ProcessUnknownDataAsync().ConfigureAwait(false);
                    throw;
                }
            }
            finally
            {
                // Runs on every path: success, default return, cancellation and other exceptions.
                // The state goes back to Started last, whether or not the transport ever started.
                await EndTransaction().ConfigureAwait(false);
                _semaphoreSlim.Release();
                SetState(TerminalState.Started);
            }
        }

        /// <summary>
        /// Звільняємо ресурси
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            // Waits, with no timeout, for a running exchange to release the semaphore before
            // disposing it and the transport; afterwards any call that reaches the semaphore
            // throws ObjectDisposedException.
            _semaphoreSlim.Wait();
            _semaphoreSlim.Dispose();

            _transportProvider.Dispose();
            SetState(TerminalState.None);
        }

        /// <summary>
        /// Звільняємо ресурси
        /// </summary>
        /// <returns></returns>
        public async ValueTask DisposeAsync()
        {
            // Same steps as Dispose, but waits for the semaphore asynchronously.
            await _semaphoreSlim.WaitAsync();
            _semaphoreSlim.Dispose();
            _transportProvider.Dispose();
            SetState(TerminalState.None);
            GC.SuppressFinalize(this);
        }

        public ValueTask<bool> CheckDeviceAsync(CancellationToken cancellationToken = default)
        {
            // Always reports true without contacting the device.
            return new ValueTask<bool>(true);
        }
    }
}
