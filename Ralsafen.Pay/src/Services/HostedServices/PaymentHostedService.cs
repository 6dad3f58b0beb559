/*
 * Every ten seconds this background service looks for POS receipts whose sync status carries an
 * error or a printed-but-not-notified flag and hands each one back to its device's job processor
 * to resend. A new database context is opened on each tick and disposed when that tick ends. For
 * each receipt, the device's processor is looked up in the shared per-device PaymentJobAccessor. A
 * receipt is resent only if it has a device, PaymentTask.Create returns data and that processor
 * exists and is Started.
 */
using Ralsafen.Payment.Data;
using Ralsafen.Payment.Data.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Ralsafen.Pay.Services.HostedServices;

/// <summary>
/// Represents payment operations hosted in background service
/// </summary>
public partial class PaymentHostedService : BackgroundService
{
    /// <summary>
    /// One timer drives every tick; Dispose releases it.
    /// </summary>
    private readonly PeriodicTimer _periodicTimer = new(TimeSpan.FromSeconds(10));
    private readonly IDbContextFactory<PaymentDatabaseContext> _factory;
    private readonly PaymentJobAccessor _paymentJobAccessor;
    private readonly ILogger<PaymentHostedService> _logger;

    public PaymentHostedService(IDbContextFactory<PaymentDatabaseContext> factory, PaymentJobAccessor paymentJobAccessor, ILogger< PaymentHostedService> logger)
    {
        _factory = factory;
        _paymentJobAccessor = paymentJobAccessor;
        _logger = logger;
    }
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        await Run(stoppingToken);
    }

    [LoggerMessage(
    EventId = 1,
    EventName = "PaymentHostedServiceError",
    Level = LogLevel.Error,
    Message = "Error while processing unprocessed tasks",
        SkipEnabledCheck = true)]
    private partial void LogError(Exception ex);
    private async Task Run(CancellationToken cancellationToken = default)
    {
        //wait for next tick
        while (!cancellationToken.IsCancellationRequested &&
            await _periodicTimer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
        {
            // An exception logs and ends only the current tick, so receipts after a failing one
            // wait for the next tick.
            try
            {
                await using var context = await _factory.CreateDbContextAsync(cancellationToken);
                // Status is a flag set: a receipt with HasError or PrintedNotNotified is picked up
                // unless Abandoned is also set. Device and PosTransaction are loaded eagerly
                // because PaymentTask.Create and the processor lookup read the device.
                var receipts = await context.Receipts
                    .Include(x => x.Device)
                    .Include(x => x.PosTransaction)
                    .Where(x => x.ReceiptType == Payment.Data.Entities.ReceiptType.POS &&
                           (x.Status.HasFlag(Payment.Data.Entities.ReceiptSyncStatus.HasError) ||
                            x.Status.HasFlag(Payment.Data.Entities.ReceiptSyncStatus.PrintedNotNotified)) &&
                           !x.Status.HasFlag(Payment.Data.Entities.ReceiptSyncStatus.Abandoned))
                    .ToListAsync(cancellationToken);
                foreach (var receipt in receipts)
                {
                    if (receipt.Device is not null)
                    {
                        var data = PaymentTask.Create(receipt, receipt.Device);
                        if (data is not null)
                        {
                            var jobProcessors = _paymentJobAccessor.Get(receipt.Device);
                            // Receipts without a started processor are skipped now and match again
                            // next tick while their flags still qualify.
                            if (jobProcessors is not null && jobProcessors.Status == PaymentJobStatus.Started)
                            {
                                await jobProcessors.Resend(data, receipt.Id, receipt.Status, cancellationToken);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }
    }
    public override void Dispose()
    {
        _periodicTimer.Dispose();
        base.Dispose();
    }
}
