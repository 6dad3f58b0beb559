/*
 * Drives card-payment terminals for payment tasks. Each call gets the terminal provider for a
 * terminal id from IPosProviderAccessor, talks to it, and keeps the matching PosTransaction record
 * in step through IPosTransactionsCommandService. ExecuteAsync maps a receipt's operation kind to
 * a terminal call. It first reuses a stored transaction of the same type if one exists; otherwise
 * it creates a record before the call and updates it with the terminal's response, whether the
 * call succeeds, fails or throws. StartAsync connects a terminal and removes it from the accessor
 * when connecting fails. ForceCancelAsync cancels by session number and deletes the record only
 * after the terminal confirms.
 */
using Ralsafen.POS;
using Ralsafen.Payment.Core.Application.Modules.PosTransactions;
using Ralsafen.Payment.Core.Application.PosProviders;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Microsoft.Extensions.Logging;

namespace Ralsafen.Payment.Core.Application;

public partial class PosTerminalCommands : IPosTerminalCommands
{
    private readonly IPosProviderAccessor _posProviderAccessor;
    private readonly IPosTransactionsCommandService _posTransactionsCommandService;
    private readonly ILogger<PosTerminalCommands> _logger;

    public PosTerminalCommands(IPosProviderAccessor posProviderAccessor, IPosTransactionsCommandService posTransactionsCommandService, ILogger<PosTerminalCommands> logger)
    {
        _posProviderAccessor = posProviderAccessor;
        _posTransactionsCommandService = posTransactionsCommandService;
        _logger = logger;
    }

    /// <summary>
    /// Source-generated logging methods; LogError is shared by ExecuteAsync and ForceCancelAsync
    /// and receives a null device name when the command carries no device.
    /// </summary>
    [LoggerMessage(EventId = 1, Level = LogLevel.Error, Message = "Error while processing new pos transaction for device {DeviceName}", EventName = "PosTerminalCommandsError")]
    private partial void LogError(Exception ex, string deviceName);

    [LoggerMessage(EventId = 2, Level = LogLevel.Warning, Message = "Pos terminal, with id {Id}, not found or not created ", EventName = "PosDeviceNotExists")]
    private partial void LogPosDeviceNotExists(int? id);

    /// <summary>
    /// Returns true if the terminal is already connected or connects during this call; a missing
    /// provider, a start that leaves it disconnected, or any exception all give false.
    /// </summary>
    public async Task<bool> StartAsync(int id, CancellationToken cancellationToken = default)
    {
        try
        {
            var pos = await _posProviderAccessor.GetOrCreateAsync(id, cancellationToken);
            if (pos == null)
            {
                LogPosDeviceNotExists(id);
                return false;
            }
            if (pos.IsConnected) return true;
            await pos.StartAsync(cancellationToken);
            var result = pos.IsConnected;
            if (!result)
            {
                _posProviderAccessor.Remove(id);
            }
            return result;
        }
        catch (Exception)
        {
            // Any exception, from the lookup or from starting, also removes the provider for this
            // id from the accessor and is swallowed without logging.
            _posProviderAccessor.Remove(id);
            return false;
        }
    }

    /// <summary>
    /// Unlike StartAsync this does not check IsConnected or start the provider; the terminal is
    /// called in whatever state GetOrCreateAsync returns it.
    /// </summary>
    public async Task<PosTerminalOperationResult> ExecuteAsync(PosTransactionCommand command, CancellationToken cancellationToken = default)
    {
        var pos = await _posProviderAccessor.GetOrCreateAsync(command.PosTerminalId, cancellationToken);
        if (pos == null)
        {
            LogPosDeviceNotExists(command.PosTerminalId);
            // With no terminal there is no stored record, so the result carries a new, unsaved
            // transaction marked Fail.
            return new PosTerminalOperationResult(false, new() { State = PosTransactionState.Fail });
        }
        // This gate runs before any lookup or record creation, so a refused force cancel leaves
        // stored transactions untouched and returns a fixed error message.
        if (!pos.CanForceCancel && command.Task.Receipt.Kind == PaymentOperationKind.ForceCancel)
        {
            return new PosTerminalOperationResult(false, new() { State = PosTransactionState.Fail }, "Комадна заборонена");
        }
        var paymentTransaction = await _posTransactionsCommandService.GetIfAlreadyProcessedAsync(command.Task, cancellationToken);

        // An unknown kind throws here, outside the try block, so the exception reaches the caller
        // after the lookup but before any record is created.
        var operationType = command.Task.Receipt.Kind switch 
        {
            PaymentOperationKind.Void => PosTransactionType.Cancel,
            PaymentOperationKind.Sale => PosTransactionType.Sale,
            PaymentOperationKind.Refund => PosTransactionType.Return,
            PaymentOperationKind.ForceCancel => PosTransactionType.ForceCancel,
            _ => throw new InvalidOperationException()
        };

        // If this task already produced a transaction of the same type, for example a Sale task
        // whose stored record is a Sale, that record is returned as a success without contacting
        // the terminal; a stored record of another type falls through and a new record is created.
        if (paymentTransaction is not null && paymentTransaction.Type == operationType)
        {
            return new PosTerminalOperationResult(true, paymentTransaction);
        }
        // The record exists before the terminal is called, so the catch block always has a record
        // to update.
        paymentTransaction = await _posTransactionsCommandService.CreateAsync(command.Task, command.Device, cancellationToken);

        TerminalResponse? terminalResponse = null;
        try
        {
            var amount = command.Amount;
            // Every terminal command gets the same fixed currency string and the receipt's
            // merchant id; refund and void read the original RRN and check number from the record
            // just created, and force cancel needs only the session number, whose null
            // OriginalPaymentInformation would throw and end in the catch as a failure.
            terminalResponse = command.Task.Receipt.Kind switch
            {
                PaymentOperationKind.Sale => await pos.SaleAsync(new SaleCommand(amount, "980", command.Task.Receipt.MerchantId), cancellationToken),
                PaymentOperationKind.Refund => await pos.RefundAsync(new RefundCommand(amount, paymentTransaction.OriginalRrn, paymentTransaction.OriginalCheckNumber, "980", command.Task.Receipt.MerchantId), cancellationToken),
                PaymentOperationKind.Void => await pos.CancelAsync(new CancelOperationWithinDay(amount, paymentTransaction.OriginalCheckNumber, "980", command.Task.Receipt.MerchantId), cancellationToken),
                PaymentOperationKind.ForceCancel => await pos.ForceCancelAsync(command.Task.Receipt.OriginalPaymentInformation!.SessionNumber, cancellationToken),
                _ => throw new InvalidOperationException()
            };
            // Passing default rather than cancellationToken keeps a cancelled caller from stopping
            // the terminal's response being saved.
            paymentTransaction = await _posTransactionsCommandService.UpdateAsync(paymentTransaction, terminalResponse, default);
            // A null response counts as failure and yields a null error message.
            if (terminalResponse is null || !terminalResponse.IsSuccess)
            {
                return new PosTerminalOperationResult(false, paymentTransaction, terminalResponse?.ErrorMessage);
            }
        }
        catch (Exception ex)
        {
            LogError(ex, command.Device?.Name!);
            // terminalResponse is still null if the terminal call threw, or holds the response if
            // the first UpdateAsync threw, so the update is retried with whatever is known.
            paymentTransaction = await _posTransactionsCommandService.UpdateAsync(paymentTransaction, terminalResponse, default);
            return new PosTerminalOperationResult(false, paymentTransaction, ex.Message);
        }
        return new PosTerminalOperationResult(true, paymentTransaction);
    }

    /// <summary>
    /// Returns true only when the terminal supports force cancel, accepts it, and the stored
    /// transaction is then removed.
    /// </summary>
    public async Task<bool> ForceCancelAsync(PosCancelCommand command, CancellationToken cancellationToken = default)
    {
        var pos = await _posProviderAccessor.GetOrCreateAsync(command.PosTerminalId);
        if (pos is null)
        {
            LogPosDeviceNotExists(command.PosTerminalId);
            return false;
        }
        if (!pos.CanForceCancel) return false;

        try
        {
            // The stored transaction is deleted only after a successful response; a null or failed
            // response keeps it and returns false.
            var response = await pos.ForceCancelAsync(command.PosTransaction.SessionNumber);
            if (response is null || !response.IsSuccess)
            {
                return false;
            }
            await _posTransactionsCommandService.RemoveAsync(command.PosTransaction);
        }
        catch (Exception ex)
        {
            LogError(ex, command.Device?.Name!);
            return false;
        }
        return true;
    }
}
