/*
 * Runs fiscal printer operations through an IDriver and records what came of them: opening a
 * shift, X and Z reports, service receipts, several print-only actions and, in ExecuteAsync,
 * printing an order receipt. Each operation calls the driver first. Only if that call succeeds
 * does it update receipt records through IReceiptsService or the current cashier through
 * IDevicesCommandService. Every operation except OpenShift then fires a success or error
 * NotificationEvent keyed by the device id. ExecuteAsync holds a static semaphore, so one receipt
 * is processed at a time across all instances. It skips printing when the stored receipt already
 * carries the Print flag, and it wraps any failure in OrderException.
 */
using System.Diagnostics.CodeAnalysis;
using Kasa.Vchasno.Client.Models;
using Ralsafen.Payment.Core.Application.Context;
using Ralsafen.Payment.Core.Application.Modules.NotificationHub;
using Ralsafen.Payment.Core.Application.Queries.Devices;
using Ralsafen.Payment.Core.Application.Services.Receipts;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Ralsafen.Payment.Services;
using Microsoft.Extensions.Logging;

namespace Ralsafen.Payment.Core.Application.Services.Order;

public partial class OrderService : IOrderService
{
    private readonly IReceiptsService _receiptsService;
    private readonly ApplicationContext _context;
    private readonly IDevicesCommandService _devicesCommandService;
    private readonly ILogger<OrderService> _logger;
    private readonly INotificationHubProvider _notificationHubProvider;

    public OrderService(
        IReceiptsService receiptsService,
        ApplicationContext context,
        IDevicesCommandService devicesCommandService,
        ILogger<OrderService> logger,
        INotificationHubProvider notificationHubProvider)
    {
        _receiptsService = receiptsService;
        _context = context;
        _devicesCommandService = devicesCommandService;
        _logger = logger;
        _notificationHubProvider = notificationHubProvider;
    }

    /// <summary>
    /// Static with an initial and maximum count of 1, so it acts as one lock shared by every
    /// OrderService instance; ExecuteAsync waits on it and releases it.
    /// </summary>
    public static readonly SemaphoreSlim _semaphoreSlim = new(1, 1);

    /// <summary>
    /// Only Gambit printers get a real driver-side shift opening, and the cashier is stored only if
    /// that succeeds. Any other printer type just records the cashier and reports success. With a
    /// null driver, nothing is called and the result is still success.
    /// </summary>
    public async Task<DriverResult> OpenShift(IDriver? driver, string name)
    {
        if (driver?.CurrentDevice.PrinterType == PrinterType.Gambit)
        {
            var result = await driver.OpenShift();
            if (result.Success)
            {
                await _receiptsService.OpenShiftAsync(driver);
                if (driver != null)
                {
                    driver.CurrentDevice.CurrentCashier = name;
                    await _devicesCommandService.SetCurrentCashierAsync(driver.CurrentDevice.Id, name);
                }
            }
            return result;
        }
        // Non-Gambit path: no shift command is sent, so the cashier name is saved without any
        // driver check.
        if (driver != null)
        {
            await _devicesCommandService.SetCurrentCashierAsync(driver.CurrentDevice.Id, name);
        }

        return DriverResult.Successed();
    }

    /// <summary>
    /// Same shift opening as the overload above, but no cashier is recorded for any printer type.
    /// </summary>
    public async Task<DriverResult> OpenShift(IDriver? driver)
    {
        if (driver?.CurrentDevice.PrinterType == PrinterType.Gambit)
        {
            var result = await driver.OpenShift();
            if (result.Success)
            {
                await _receiptsService.OpenShiftAsync(driver);
            }
            return result;
        }
        return DriverResult.Successed();
    }

    /// <summary>
    /// A Z report closes the shift, so on success the cashier is cleared both in storage and on the
    /// in-memory device. A failed report leaves the cashier in place but still fires an error
    /// notification.
    /// </summary>
    public async Task<DriverResult> ZReport(IDriver driver)
    {
        var result = await driver.PrintZReport();
        if (result.Success)
        {
            await _receiptsService.ZReportAsync(driver);
            // Cleared in storage before the in-memory copy; if this call throws, the device keeps
            // its cashier name.
            await _devicesCommandService.SetCurrentCashierAsync(driver.CurrentDevice.Id, null);
            driver.CurrentDevice.CurrentCashier = null;
        }
        Notify(driver, result, EventTrigger.ZReport);
        return result;
    }

    public async Task<DriverResult> XReport(IDriver driver)
    {
        var result = await driver.PrintXReport();
        if (result.Success)
        {
            await _receiptsService.XReportAsync(driver);
        }
        Notify(driver, result, EventTrigger.XReport);
        return result;
    }

    public async Task<DriverResult> PrintNullReceiptAsync(IDriver driver)
    {
        var result = await driver.PrintNullReceipt();
        Notify(driver, result, EventTrigger.NullReceipt);
        return result;
    }

    public async Task<DriverResult> PrintDuplicateReceipt(IDriver driver)
    {
        var result = await driver.PrintDuplicateReceipt();
        Notify(driver, result, EventTrigger.DuplicateReceipt);
        return result;
    }

    public async Task<DriverResult> PrintReport(IDriver driver, int type)
    {
        var result = await driver.PrintReport(type);
        Notify(driver, result, EventTrigger.Report);
        return result;
    }

    public async Task<DriverResult> PrintPeriodicReport(IDriver driver, DateTime from, DateTime to, bool isFull)
    {
        var result = await driver.PrintPeriodicReport(from, to, isFull);
        Notify(driver, result, EventTrigger.PeriodicReport);
        return result;
    }

    /// <summary>
    /// Maps the driver result to a Success event without details, or to an Error event that carries
    /// the failed result.
    /// </summary>
    private void Notify(IDriver driver, DriverResult result, EventTrigger eventTrigger)
    {
        if (result.Success)
        {
            _notificationHubProvider.Fire(
                driver.CurrentDevice.Id,
                new NotificationEvent(eventTrigger, EventSeverity.Success))
                ;
        }
        else
        {
            _notificationHubProvider.Fire(
                driver.CurrentDevice.Id,
                new NotificationEvent(eventTrigger, EventSeverity.Error, result));
        }
    }

    /// <summary>
    /// Stores the service receipt only after the driver prints it. The success event carries the
    /// sum as its message (for 150.5 it reads "Сума: 150.5"), while the error event carries no
    /// message.
    /// </summary>
    public async Task<DriverResult> ServiceReceipt(IDriver driver, double sum)
    {
        var result = await driver.ServiceReceipt(sum);
        if (result.Success)
        {
            await _receiptsService.ServiceReceiptAsync(driver, sum);
            _notificationHubProvider.Fire(
                driver.CurrentDevice.Id,
                new NotificationEvent(EventTrigger.ServiceReceipt, EventSeverity.Success, result, $"Сума: {sum}"));
        }
        else
        {
            _notificationHubProvider.Fire(
                driver.CurrentDevice.Id,
                new NotificationEvent(EventTrigger.ServiceReceipt, EventSeverity.Error, result, default(string)));
        }
        return result;
    }

    /// <summary>
    /// Cashier example: with Cashier "" or null in the options, it falls back to the logged-in
    /// user's short name; with no user it stays null. Begin is logged before the lock is taken, and
    /// Finish is logged in finally even after early returns or failures.
    /// </summary>
    public async Task<OrderResult> ExecuteAsync(IDriver driver, PaymentTask paymentTask, OrderOptions orderOptions, CancellationToken cancellationToken = default)
    {
        var cashier = !string.IsNullOrEmpty(orderOptions.Cashier) ? orderOptions.Cashier : _context.User?.GetShortName();
        LogBegin(paymentTask.Receipt.BookingId, cashier);
        Receipt? receipt = null;
        // Tracks whether WaitAsync completed, so that a cancellation or error while waiting does
        // not release a lock that this call never took.
        var acquired = false;
        try
        {
            await _semaphoreSlim.WaitAsync(cancellationToken);
            acquired = true;
            await orderOptions.Started(paymentTask, cancellationToken);

            receipt = await _receiptsService.ValidateAsync(paymentTask, cancellationToken);
            // A receipt with no record, or whose status lacks the Print flag (for example one
            // marked only Error), is (re)printed. A receipt that already has Print goes to the
            // Paid branch without printing again.
            if (receipt is null || !receipt.Status.HasFlag(ReceiptSyncStatus.Print))
            {
                // This is the last point where cancellation stops the flow before any record is
                // created. From here on, storage calls and Begin get CancellationToken.None, so
                // they are not interrupted, while the print itself still observes the caller's
                // token.
                cancellationToken.ThrowIfCancellationRequested();
                receipt = await CreateOrResetReceipt(receipt, driver, paymentTask, CancellationToken.None);
                if (receipt.PosTransaction != null)
                {
                    // Fills the original payment information from the receipt's POS transaction,
                    // but only if the task has none yet.
                    paymentTask.Receipt.OriginalPaymentInformation ??= new GambitPaymentInformation(receipt.PosTransaction);
                }
                // The receipt id is attached before Begin and Print, so both see which stored
                // receipt this task belongs to.
                paymentTask = paymentTask with
                {
                    ReceiptId = receipt.Id,
                };
                await orderOptions.Begin(paymentTask, CancellationToken.None);
                var printingResult = await driver.Print(paymentTask, new PrintingOptions(cashier, orderOptions.UsePosTerminal), cancellationToken);
                if (printingResult.Success)
                {
                    // Marks the receipt as printed, then copies the fiscal identifiers returned by
                    // the printer into the task so the caller gets them in OrderResult.
                    await _receiptsService.SetStatusAsync(receipt, ReceiptSyncStatus.Print, printingResult, CancellationToken.None);

                    paymentTask = paymentTask with
                    {
                        Status = PaymentTaskStatus.Printed,
                        CheckId = printingResult.CheckId,
                        VchasnoId = printingResult.VchasnoId,
                        DeviceSerialNumber = driver.SerialNumber,
                        FiscalNumber = printingResult.FiscalNumber,
                        DalsanorReceiptNumber = printingResult.DalsanorReceiptNumber,
                        QrCodeLink = printingResult.CheckUrl,
                        VchasnoReceiptKey = printingResult.Tag,
                        ReceiptId = receipt.Id,
                        ResultPaymentInformation = printingResult.Task.ResultPaymentInformation
                    };
                    _notificationHubProvider.Fire(driver.CurrentDevice.Id, new NotificationEvent(EventTrigger.Receipt, EventSeverity.Success, Message: paymentTask.Format()));
                    return new OrderResult(receipt, paymentTask, printingResult);
                }
                // A failed print is not thrown: the receipt is marked Error, the driver's error
                // texts go into the task, and a normal OrderResult is returned. A later call then
                // reprints, because the Print flag is missing.
                await _receiptsService.SetStatusAsync(receipt, ReceiptSyncStatus.Error, printingResult, CancellationToken.None);

                paymentTask = paymentTask with
                {
                    Status = PaymentTaskStatus.Error,
                    Error = printingResult.Result.ErrorText,
                    ErrorDetails = printingResult.Result.ErrorExText,
                    ReceiptId = receipt.Id
                };
                _notificationHubProvider.Fire(driver.CurrentDevice.Id, new NotificationEvent(EventTrigger.Receipt, EventSeverity.Error, printingResult.Result, Message: paymentTask.Format()));
                return new OrderResult(receipt, paymentTask, printingResult);
            }
            // Already-printed path: the task is rebuilt from the stored receipt, including the
            // user who created it, and returned with no driver result.
            paymentTask = paymentTask with
            {
                Status = PaymentTaskStatus.Paid,
                CheckId = receipt.CheckId,
                VchasnoId = receipt.VchasnoId,
                UserId = receipt.CreatedById,
                DeviceSerialNumber = driver.SerialNumber,
                FiscalNumber = receipt.FiscalNumber,
                DalsanorReceiptNumber = receipt.DalsanorReceiptNumber,
                QrCodeLink = receipt.CheckUrl,
                VchasnoReceiptKey = receipt.Tag,
                ReceiptId = receipt.Id,
            };
            return new OrderResult(receipt, paymentTask);
        }
        catch (Exception e)
        {
            // Any exception, including cancellation, ends here. The notification carries the
            // driver's last result and the innermost exception message, and the OrderException
            // carries the task as last reassigned, so after a reset it includes the receipt id.
            LogError(e, paymentTask.Receipt.BookingId);
            _notificationHubProvider.Fire(driver.CurrentDevice.Id, new NotificationEvent(EventTrigger.Receipt, EventSeverity.Error, await driver.GetLastDriverResult(), e.GetBaseException().Message));
            throw new OrderException(paymentTask, e);
        }
        finally
        {
            // Runs on every exit path, including returns from inside try, so the lock cannot stay
            // held after a print finishes or fails.
            if (acquired)
            {
                _semaphoreSlim.Release();
            }
            LogFinish(paymentTask.Receipt.BookingId);
        }
    }

    /// <summary>
    /// Reuses an existing receipt by resetting its status to New. If the reset returns null, or
    /// there was no receipt, a new one is saved with status New.
    /// </summary>
    private async Task<Receipt> CreateOrResetReceipt(Receipt? receipt, IDriver driver, PaymentTask paymentTask,
        CancellationToken cancellationToken = default)
    {
        if (receipt is not null)
        {
            if ((receipt = await _receiptsService.ResetStatusAsync(receipt.Id, syncStatus: ReceiptSyncStatus.New, cancellationToken)) is null)
            {
                return await _receiptsService.SaveAsync(paymentTask, driver, syncStatus: ReceiptSyncStatus.New, cancellationToken);
            }
            return receipt;
        }

        return await _receiptsService.SaveAsync(paymentTask, driver, syncStatus: ReceiptSyncStatus.New, cancellationToken);
    }


    /// <summary>
    /// Source-generated logging methods; SkipEnabledCheck makes the generated code log without
    /// first checking whether the level is enabled.
    /// </summary>
    [LoggerMessage(
       EventId = 1,
       SkipEnabledCheck = true,
       Level = LogLevel.Information,
       Message = "begin processing booking: {BookingId} and cashier: {Cashier}")]
    private partial void LogBegin(int bookingId, string? cashier);

    [LoggerMessage(
       EventId = 2,
       SkipEnabledCheck = true,
       Level = LogLevel.Error,
       Message = "Error while processing booking: {BookingId}")]
    private partial void LogError(Exception ex, int bookingId);

    [LoggerMessage(
       EventId = 3,
       SkipEnabledCheck = true,
       Level = LogLevel.Information,
       Message = "Finish processing booking: {BookingId}")]
    private partial void LogFinish(int bookingId);
}
