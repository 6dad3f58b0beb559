/*
 * Stores POS payment transactions, opening a fresh database context for each call. CreateAsync
 * replaces any rows for the task's receipt with a new transaction. GetIfAlreadyProcessedAsync
 * finds a non-rejected row for the task's operation id. UpdateAsync either copies the terminal's
 * response onto a transaction or deletes it when there is no response. RemoveAsync deletes by id.
 */
using Ralsafen.Payment.Data;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Ralsafen.POS;
using Microsoft.EntityFrameworkCore;

namespace Ralsafen.Payment.Core.Application.Modules.PosTransactions;

public class PosTransactionsCommandService : IPosTransactionsCommandService
{
    private readonly IDbContextFactory<PaymentDatabaseContext> _factory;

    public PosTransactionsCommandService(
		IDbContextFactory<PaymentDatabaseContext> factory)
	{
		_factory = factory;
	}

    public async Task RemoveAsync(PosTransaction transaction, CancellationToken cancellationToken = default)
    {
        await using var db = await _factory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

		// Runs as a direct DELETE, with no tracking; only the Id of the passed transaction is
		// read.
		await db.PosTransactions
			.Where(x => x.Id == transaction.Id)
			.ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
	}

	public async Task<PosTransaction> UpdateAsync(
		PosTransaction transaction,
		TerminalResponse terminalResponse,
		CancellationToken cancellationToken = default)
	{
		await using var db = await _factory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

        if (terminalResponse is not null)
		{
			//чек содержит какие-то реквизиты по плетежу
			db.Attach(transaction);

			transaction.At = terminalResponse.At;
			transaction.AuthorizeCode = terminalResponse.AuthCode;
			transaction.SessionNumber = terminalResponse.SessionNumber;
			transaction.Rrn = terminalResponse.Rrn;
			transaction.CardNumber = terminalResponse.CardNumber;
			transaction.CheckNumber = terminalResponse.CheckNumber;
			transaction.CurrencyNumber = terminalResponse.CurrencyNumber;
			transaction.MerchId = terminalResponse.MerchId;
			transaction.CardName = terminalResponse.CardName;
			transaction.TerminalId = terminalResponse.TerminalId;
			transaction.PaymentSystem = terminalResponse.PaymentSystem;
			transaction.BankName = terminalResponse.BankName;
			// A missing fee is stored as zero.
			transaction.Commision = terminalResponse.TransactionFee ?? 0;
			transaction.SignatureRequired = terminalResponse.SignatureRequired;
			transaction.State = terminalResponse.IsSuccess
				? PosTransactionState.Approved
				: PosTransactionState.Rejected;
		}
		else
		{
			// print failed. remove payment request
            db.Remove(transaction);
		}

        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        return transaction;
    }

    public async Task<PosTransaction> GetIfAlreadyProcessedAsync(
		PaymentTask task,
		CancellationToken cancellationToken = default)
	{
		// Without an operation id nothing can match, so the database is not queried.
		if (!task.OperationId.HasValue)
		{
			return null;
		}

		await using var db = await _factory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

        // Rejected attempts are ignored, so a task whose only earlier row was rejected yields
        // null. With several matches, no ordering decides which is returned.
        var result = await db.PosTransactions
			.Where(x => x.OperationId == task.OperationId && x.State != PosTransactionState.Rejected)
			.FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

        return result;
    }

    public async Task<PosTransaction> CreateAsync(
        PaymentTask task,
        Device device,
        CancellationToken cancellationToken = default)
    {
        await using var db = await _factory
            .CreateDbContextAsync(cancellationToken)
            .ConfigureAwait(false);

        if (task.ReceiptId != null)
        {
            // This delete executes immediately, before the new row is built. If the kind mapping
            // below throws, the receipt's earlier rows are already gone.
            await db.PosTransactions.Where(x => x.ReceiptId == task.ReceiptId).ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
        }

        var transaction = new PosTransaction
        {
            Amount = task.Receipt.ReceiptPayment.Card,
            DeviceId = device.PosTerminalId,
            OriginDeviceId = device.Id,
            ReceiptId = task.ReceiptId,
            OperationId = task.OperationId,
            Type = task.Receipt.Kind switch
            {
                PaymentOperationKind.Sale => PosTransactionType.Sale,
                PaymentOperationKind.Refund => PosTransactionType.Refund,
                PaymentOperationKind.Void => PosTransactionType.Void,
                PaymentOperationKind.PreAuthentication => PosTransactionType.Authorize,
                PaymentOperationKind.ForceCancel => PosTransactionType.ForceCancel,
                _ => throw new InvalidOperationException()
            }
        };

        // Original check number and RRN are copied only for non-sale operations that carry
        // original payment details.
        if (transaction.Type != PosTransactionType.Sale && task.Receipt.OriginalPaymentInformation is not null)
        {
            var originalInformation = task.Receipt.OriginalPaymentInformation;

            transaction.OriginalCheckNumber = originalInformation.PosCheckNumber;
            transaction.OriginalRrn = originalInformation.Rrn;
        }

        if (device.PosTerminalId is not null)
        {
            // When the linked terminal row is not found, FirstOrDefault leaves the default value
            // here.
            transaction.PosDeviceId = await db.Devices.Where(x => x.Id == device.PosTerminalId.Value).Select(x => x.UniqId).FirstOrDefaultAsync(cancellationToken);
        }
        else if (device.ProviderType == ProviderType.Cpos)
        {
            // A Cpos device with no linked terminal acts as its own terminal. Other unlinked
            // devices leave PosDeviceId unset.
            transaction.PosDeviceId = device.UniqId;
        }

        db.Add(transaction);
        await db.SaveChangesAsync(cancellationToken);

        return transaction;
    }
}
