/*
 * Runs card operations on a Privat24 payment terminal by turning sale, refund, cancel, ping and
 * terminal-info requests into Privat24TransactionMessage objects and sending them through an
 * ITransportProvider. Each request goes through ExecuteAsync. It first starts the transport when
 * the device check fails or the transport is not connected. It then holds a one-slot semaphore so
 * only one exchange runs at a time, marks the terminal Busy and restores the earlier state
 * afterwards. BuildResponse turns the raw result into a TerminalResponse, and the static factories
 * build the terminal over TCP or a serial port.
 */
using Ralsafen.POS.Privat24.Tcp;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.POS.Privat24;

public partial class PrivatPosTerminal(Guid id, ITransportProvider provider, ILogger<PrivatPosTerminal> logger) :
    ITerminal
    , ITerminalStaticFactory
{
    private readonly ITransportProvider _transportProvider = provider;
    private readonly ILogger<PrivatPosTerminal> _logger = logger;
    /// <summary>
    /// Kept as an int so SetState can write it with Interlocked.Exchange; State casts it back to
    /// TerminalState.
    /// </summary>
    private int _state;

    public TerminalState State => (TerminalState)this._state;

    public bool IsConnected => _transportProvider.IsConnected;
    public bool CanForceCancel => false;
    public Guid Id { get; } = id;

    /// <summary>
    /// One slot, and not re-entrant: code that already holds it must not call StartAsync,
    /// CheckDeviceAsync or ExecuteAsync, or it waits on itself.
    /// </summary>
    private readonly System.Threading.SemaphoreSlim _semaphoreSlim = new(1, 1);

    private void SetState(TerminalState state)
    {
        Interlocked.Exchange(ref _state, (int)state);
    }

    private async ValueTask StartIfNotStarted(CancellationToken cancellationToken = default)
    {
        // IsConnected is read only when the transport's device check returns true; either a failed
        // check or a dropped connection leads to a restart.
        if (await _transportProvider.CheckDeviceAsync() && this.IsConnected)
            return;

        BeginStartIfNotStarted();

        await this.StartAsync(cancellationToken).ConfigureAwait(false);
    }

    [LoggerMessage(
        EventId = 1,
        Level = LogLevel.Information,
        Message = "Connection is not configured, starting...")]
    partial void BeginStartIfNotStarted();

    public async ValueTask<bool> CheckDeviceAsync(CancellationToken cancellationToken = default)
    {
        var acquired = false;
        try
        {
            await _semaphoreSlim.WaitAsync(cancellationToken).ConfigureAwait(false);
            acquired = true;
            return await _transportProvider.CheckDeviceAsync();
        }
        catch (Exception)
        {
            // Any failure, cancellation included, is reported as an unreachable device rather than
            // thrown.
            return false;
        }
        finally
        {
            // Released only when taken: WaitAsync throws on cancellation without taking it.
            if (acquired)
            {
                _semaphoreSlim.Release();
            }
        }
    }

    /// <summary>
    /// Known response codes are checked before the Error flag, so a reply carrying one of them
    /// fails even when Error is false; for example, ResponseCode "1005" with Error false still
    /// gives IsSuccess false with that code's fixed message. Only then does a non-error reply
    /// become a successful response; a null reply or an error without a description gets the
    /// generic message.
    /// </summary>
    private static TerminalResponse BuildResponse(Privat24TransactionMessageResult? data)
    {
        if (data?.Params?.ResponseCode == "1001")
            return new TerminalResponse() { IsSuccess = false, ErrorMessage = "Операція скасована користувачем" };
        if (data?.Params?.ResponseCode == "1005")
            return new TerminalResponse() { IsSuccess = false, ErrorMessage = "У принтері немає паперу" };
        if (data?.Params?.ResponseCode == "1004")
            return new TerminalResponse() { IsSuccess = false, ErrorMessage = "Немає з'єднання з хостом" };
        if (data?.Params?.ResponseCode is "1002" or "1003" or "1000" or "1006" or "1007" or "1008")
            return new TerminalResponse() { IsSuccess = false, ErrorMessage = "Помилка" };
        if (data is not null && !data.Error)
            return new TerminalResponse(data);
        return new TerminalResponse() { IsSuccess = false, ErrorMessage = data?.ErrorDescription ?? "Помилка" };
    }

    public async Task<TerminalResponse> CancelAsync(CancelOperationWithinDay command, CancellationToken cancellationToken = default)
    {
        // A same-day cancel is sent as a Withdrawal that carries only the cheque number as the
        // invoice number.
        Privat24TransactionMessage message = new()
        {
            Method = Privat24Method.Withdrawal,
            Params = new()
            {
                InvoiceNumber = command.ChequeNumber
            }
        };

        Privat24TransactionMessageResult? data = await ExecuteAsync(message, cancellationToken);

        return BuildResponse(data);
    }

    public void Dispose()
    {
        // Waits until a running exchange releases the semaphore, so the transport is not disposed
        // in the middle of a request; the slot is kept until the semaphore is disposed.
        _semaphoreSlim.Wait();

        _semaphoreSlim.Dispose();
        _transportProvider.Dispose();

        this.SetState(TerminalState.None);
        GC.SuppressFinalize(this);
    }

    public async ValueTask DisposeAsync()
    {
        await _semaphoreSlim.WaitAsync();

        _semaphoreSlim.Dispose();
        _transportProvider.Dispose();

        this.SetState(TerminalState.None);
        GC.SuppressFinalize(this);
    }

    public ValueTask<TerminalResponse> ForceCancelAsync(string sessionNumber, CancellationToken cancellationToken = default)
    {
        // Matches CanForceCancel returning false.
        throw new NotSupportedException();
    }

    public async Task<TerminalResponse> RefundAsync(RefundCommand command, CancellationToken cancellationToken = default)
    {
        Privat24TransactionMessage baseMessage;

        // A non-empty RRN selects a Refund by RRN and merchant; otherwise a WithdrawalPartly
        // against the cheque number is sent.
        if (command?.Rrn is not null and { Length: > 0 })
        {
            baseMessage = new()
            {
                Method = Privat24Method.Refund,
                Params = new()
                {
                    Amount = command.Amount.ToString("F2", System.Globalization.CultureInfo.InvariantCulture),
                    Discount = "",
                    MerchantId = command.Merchant ?? "",
                    Rrn = command.Rrn
                }
            };
        }
        else
        {
            baseMessage = new()
            {
                Method = Privat24Method.WithdrawalPartly,
                Params = new()
                {
                    Amount = command.Amount.ToString("F2", System.Globalization.CultureInfo.InvariantCulture),
                    InvoiceNumber = command.ChequeNumber
                }
            };
        }


        Privat24TransactionMessageResult? data = await ExecuteAsync(baseMessage, cancellationToken);

        return BuildResponse(data);
    }

    public async Task<TerminalResponse> SaleAsync(SaleCommand command, CancellationToken cancellationToken = default)
    {
        // Facepay goes as the text "false", and the discount and sub-merchant go as empty strings,
        // not left unset.
        Privat24TransactionMessage message = new()
        {
            Method = Privat24Method.Purchase,
            Params = new()
            {
                Facepay = "false",
                Amount = command.Amount.ToString("F2", System.Globalization.CultureInfo.InvariantCulture),
                Discount = "",
                MerchantId = command.Merchant ?? "",
                SubMerchant = ""
            }
        };

        Privat24TransactionMessageResult? data = await ExecuteAsync(message, cancellationToken);

        return BuildResponse(data);
    }

    public async ValueTask StartAsync(CancellationToken cancellationToken = default)
    {
        var id = Guid.NewGuid();

        LogBeginExecute(id, Privat24Method.ServiceMessage);

        using CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The 30-second limit covers both the wait for the semaphore and the transport start; the
        // caller's token can still cancel earlier.
        cts.CancelAfter(TimeSpan.FromSeconds(30));

        await _semaphoreSlim.WaitAsync(cts.Token).ConfigureAwait(false);
        try
        {
            await _transportProvider.StartAsync(cts.Token).ConfigureAwait(false);

            // The state follows the connection result, so a start that finishes without connecting
            // leaves the terminal in None.
            if (_transportProvider.IsConnected)
            {
                this.SetState(TerminalState.Started);
            }
            else
            {
                this.SetState(TerminalState.None);
            }

            LogConnectedState(id, _transportProvider.IsConnected);
        }
        finally
        {
            _semaphoreSlim.Release();

            LogEndExecute(id);
        }
    }

    public async Task<bool> VerifyAsync(CancellationToken cancellationToken = default)
    {
        Privat24TransactionMessage message = new()
        {
            Method = Privat24Method.PingDevice,
        };

        Privat24TransactionMessageResult? data = await ExecuteAsync(message, cancellationToken).ConfigureAwait(false);
        // Only the Error flag is checked here; the response code is not looked at.
        return data != null && data.Error == false;
    }

    public async Task<string?> GetTerminalIdAsync(CancellationToken cancellationToken = default)
    {
        Privat24TransactionMessage message = new()
        {
            Method = Privat24Method.GetTerminalInfo,
        };

        Privat24TransactionMessageResult? data = await ExecuteAsync(message, cancellationToken).ConfigureAwait(false);

        // Null when the reply, its Params or the terminal id is missing.
        return data?.Params?.TerminalId;
    }

    private async Task<Privat24TransactionMessageResult?> ExecuteAsync(Privat24TransactionMessage request, CancellationToken cancellationToken = default, bool allowRestart = true)
    {
        var id = Guid.NewGuid();

        LogBeginExecute(id, request.Method);

        // This must run before the semaphore is taken here, because StartAsync takes the same
        // semaphore and would wait forever on this call.
        await StartIfNotStarted(cancellationToken).ConfigureAwait(false);

        await _semaphoreSlim.WaitAsync(cancellationToken);
        // The state is read after the semaphore is acquired, so the finally block restores what
        // was there before this exchange, e.g. Started, then Busy, then Started again.
        TerminalState state = this.State;

        Privat24TransactionMessageResult? result = null;

        try
        {
            this.SetState(TerminalState.Busy);

            result = await _transportProvider.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);

            LogExecuteResult(result?.Method, result?.Error, result?.ErrorDescription, result?.Params?.ResponseCode);

            // A busy reply from the device is swapped for an error result with a fixed message, so
            // callers and BuildResponse treat it as a failure.
            if (result?.IsBusy() == true)
            {
                return new Privat24TransactionMessageResult()
                {
                    Error = true,
                    ErrorDescription = "Помилка, термінал зайнятиий"
                };
            }

            return result;
        }
        catch (IOException)
        {
            return new Privat24TransactionMessageResult()
            {
                Error = true,
                ErrorDescription = "З'єднання з терміналом було втрачено, спробуйте ще раз"
            };
        }
        catch (Exception)
        {
            LogInterrupt();

            await _transportProvider.InterruptAsync();
            throw;
        }
        finally
        {
            this.SetState(state);

            _semaphoreSlim.Release();

            LogEndExecute(id);
        }
    }

    [LoggerMessage(
        EventId = 2,
        Level = LogLevel.Information,
        Message = "Executing new transationcion with id: {Id} for method: {Method}")]
    partial void LogBeginExecute(Guid id, Privat24Method method);


    [LoggerMessage(EventId = 3, Level = LogLevel.Information,
        Message = "Got result for {Method}; with error: {Error}-{ErrorMessage}; ResponseCode: {Code}")]
    partial void LogExecuteResult(Privat24Method? method, bool? error, string? errorMessage, string? code);

    [LoggerMessage(EventId = 4, Level = LogLevel.Information, Message = "Transaction has been Interrupted")]
    partial void LogInterrupt();

    [LoggerMessage(EventId = 5, Level = LogLevel.Information, Message = "Transaction with id: {Id} has been finished")]
    partial void LogEndExecute(Guid id);

    [LoggerMessage(EventId = 6, Level = LogLevel.Information, Message = "[{Id}] Connect operation has been completed with state: {State}")]
    partial void LogConnectedState(Guid id, bool state);

    public static ITerminal CreateTcp(Guid id, string ipAddres, int port, ILoggerFactory loggerFactory)
    {
        // The TCP transport gets its own logger from the same factory.
        return new PrivatPosTerminal(id, new TcpTransportProvider(ipAddres, port, loggerFactory.CreateLogger<TcpTransportProvider>()), loggerFactory.CreateLogger<PrivatPosTerminal>());
    }

    public static ITerminal CreateSerial(Guid id, string comPortName, int baudRate, ILoggerFactory loggerFactory)
    {
        // The serial transport is built without a logger.
        return new PrivatPosTerminal(id, new SerialTransportProvider(comPortName, baudRate), loggerFactory.CreateLogger<PrivatPosTerminal>());
    }
}
