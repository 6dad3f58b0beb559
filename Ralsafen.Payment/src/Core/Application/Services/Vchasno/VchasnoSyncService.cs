/*
 * Runs one sync pass for one device over a single context. Matching receipts are streamed and
 * tracked, each Tag is re-sent to the register, and any returned document code and QR link go to
 * the Gambit client. Local fields change only after that call reports acceptance, and one save at
 * the end writes all the changes. Any exception is logged and swallowed, which also skips the
 * final save for that pass.
 */
using Kasa.Vchasno.Client;
using Ralsafen.Payment.Core.Application.HttpClients;
using Ralsafen.Payment.Data;
using Ralsafen.Payment.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace Ralsafen.Payment.Core.Application.Services.Vchasno;

/// <summary>
/// Re-polls the fiscal register for its device's stored receipts that have a Tag but no fiscal
/// number yet, and copies issued numbers back once the booking system accepts them.
/// </summary>
public class VchasnoSyncService : IVchasnoSyncService
{
    private readonly IDbContextFactory<PaymentDatabaseContext> _factory;
    private readonly GambitHttpClient _gambitHttpClient;
    private readonly IVchasnoHttpClient _client;
    /// <summary>
    /// Fixed per instance, so each device needs its own service.
    /// </summary>
    private readonly int _deviceId;

    public VchasnoSyncService(
        IDbContextFactory<PaymentDatabaseContext> factory,
        GambitHttpClient gambitHttpClient,
        IVchasnoHttpClient client,
        int deviceId)
    {
        _factory = factory;
        _gambitHttpClient = gambitHttpClient;
        _client = client;
        _deviceId = deviceId;
    }

    public async Task SyncAsync()
    {
        try
        {
            await using var context = await _factory.CreateDbContextAsync();

            // Receipts that have a FiscalNumber drop out of this filter, so a receipt stops being
            // polled once an accepted result is stored.
            var receipts = context.Receipts
                .Where(x => !string.IsNullOrEmpty(x.Tag) &&
                            x.DeviceId == _deviceId &&
                            x.Device.PrinterType == PrinterType.Vchasno &&
                            string.IsNullOrEmpty(x.FiscalNumber))
                .AsAsyncEnumerable();

            await foreach (var receipt in receipts)
            {
                var result = await _client.RepeatAsync<Kasa.Vchasno.Client.Models.Responses.ReceiptResponse>(receipt.Tag);

                // With no response or no info, the receipt stays as it is for the next pass.
                if (result?.Info == null) continue;

                // A missing booking id is sent as 0.
                var accepted = await _gambitHttpClient.UpdateVchasno(result.Tag, new UpdateVchasnoReceipt
                (
                    receipt.BookingId ?? 0,
                    result.Info.DocCode,
                    result.Info.Qr
                ));

                if (accepted)
                {
                    receipt.FiscalNumber = result.Info.DocCode;
                    receipt.VchasnoId = result.Info.DocCode;
                    receipt.CheckUrl = result.Info.Qr;
                }
            }

            await context.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "[SyncAsync] Error");
        }
    }
}
