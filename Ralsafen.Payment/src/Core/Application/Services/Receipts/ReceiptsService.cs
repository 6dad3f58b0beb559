/*
 * Records cash-register activity as receipt rows and updates their sync status. Every method opens
 * its own short-lived context from the factory, so calls share no tracked state and each save
 * stands alone. SaveAsync writes a sale or return built from a payment task, the shift and report
 * methods write bare marker rows tagged with the driver's device, and ValidateAsync looks for a
 * stored receipt that matches a task. The SetStatusAsync overloads OR a flag into Status, while
 * ResetStatusAsync replaces it outright.
 */
using System.Text.Json;
using Ralsafen.Payment.Core.Application.Context;
using Ralsafen.Payment.Data;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Ralsafen.Payment.Services;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace Ralsafen.Payment.Core.Application.Services.Receipts;

public class ReceiptsService : IReceiptsService
{
    /// <summary>
    /// A factory rather than one context, so concurrent calls on this service never share a
    /// context.
    /// </summary>
    private readonly IDbContextFactory<PaymentDatabaseContext> _factory;
    /// <summary>
    /// Source of the current user, whose Id fills CreatedById on shift, report and service rows,
    /// with 0 when no user is set.
    /// </summary>
    private readonly ApplicationContext _applicationContext;

    public ReceiptsService(IDbContextFactory<PaymentDatabaseContext> factory, ApplicationContext applicationContext)
    {
        _factory = factory;
        _applicationContext = applicationContext;
    }

    /// <summary>
    /// Returns one page of five receipts for the driver's device, highest Id first, matching either
    /// the serial number or the device id; page 1 skips 0 rows, and page 3 skips 10 and takes rows
    /// 11 to 15.
    /// </summary>
    public async Task<List<ReceiptDto>> GetAll(IDriver driver, int page = 1)
    {
        await using var context = await _factory.CreateDbContextAsync();

        var receipts = await context.Receipts
            .Where(x => x.DeviceSerialNumber == driver.SerialNumber || x.DeviceId == driver.CurrentDevice.Id)
            .OrderByDescending(x => x.Id)
            .Skip((page - 1) * 5).Take(5)
            .ToListAsync();

        return receipts.ConvertAll<ReceiptDto>(x => new ReceiptDto(x));
    }

    /// <summary>
    /// Looks for a receipt already stored for this task, first by operation id and then by booking,
    /// and returns it only if its return flag and payment equal the task's; otherwise it returns
    /// null.
    /// </summary>
    public async Task<Receipt?> ValidateAsync(
        PaymentTask task,
        CancellationToken cancellationToken = default)
    {
        await using var context = await _factory.CreateDbContextAsync(cancellationToken);

        if (task.Receipt.OperationId.HasValue)
        {
            // Takes the first row with this operation id; if it differs in direction or payment,
            // the search falls through to the booking lookup instead of returning null.
            var single = await context.Receipts
                .Where(x => x.OperationId == task.Receipt.OperationId)
                .FirstOrDefaultAsync();

            if (single is not null)
            {
                if (single.IsReturn == task.Receipt.IsReturn && task.Receipt.ReceiptPayment == single.Payment)
                {
                    return single;
                }
            }
        }

        // Loads the booking's receipts together with their POS transactions, so a returned receipt
        // carries that navigation.
        var receipts = await context.Receipts
            .Where(x => x.BookingId == task.Receipt.BookingId)
            .Include(x => x.PosTransaction)
            .ToListAsync(cancellationToken);
        
        // Sorting by creation time happens in memory after loading, so the last element is the
        // most recent receipt for the booking.
        receipts = receipts.OrderBy(x => x.CreatedAt).ToList();

        if (receipts.Count == 0)
        {
            return null;
        }

        // Only that latest receipt is compared; an older matching receipt is ignored when a newer
        // one differs.
        var receipt = receipts.Last();
        
        if (receipt.IsReturn == task.Receipt.IsReturn 
            && receipt.Payment == task.Receipt.ReceiptPayment)
        {
            return receipt;
        }

        return null;
    }

    /// <summary>
    /// Writes an open-shift marker row with no payment, goods or patient, marked Processing, for
    /// the driver's current device and serial number.
    /// </summary>
    public async Task OpenShiftAsync(
        IDriver driver,
        CancellationToken cancellationToken = default)
    {
        await using var context = await _factory.CreateDbContextAsync(cancellationToken);

        var receipt = new Receipt
        {
            ReceiptType = ReceiptType.OpenCashShift,
            DeviceId = driver.CurrentDevice.Id,
            Payment = null,
            Status = ReceiptSyncStatus.Processing,
            DeviceSerialNumber = driver.SerialNumber,
            ReceiptGoods = null,
            PatientId = null,
            CreatedById = _applicationContext.User?.Id ?? 0,
            CreatedAt =  DateTimeOffset.Now
        };

        context.Receipts.Add(receipt);
        await context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Same shape as the open-shift row, but typed as a Z report.
    /// </summary>
    public async Task ZReportAsync(
        IDriver driver,
        CancellationToken cancellationToken = default)
    {
        await using var context = await _factory.CreateDbContextAsync(cancellationToken);

        var receipt = new Receipt
        {
            ReceiptType = ReceiptType.ZReport,
            DeviceId = driver.CurrentDevice.Id,
            Status = ReceiptSyncStatus.Processing,
            Payment = null,
            DeviceSerialNumber = driver.SerialNumber,
            ReceiptGoods = null,
            PatientId = null,
            CreatedById = _applicationContext.User?.Id ?? 0,
            CreatedAt = DateTimeOffset.Now
        };

        context.Receipts.Add(receipt);
        await context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Same shape again, typed as an X report.
    /// </summary>
    public async Task XReportAsync(
        IDriver driver,
        CancellationToken cancellationToken = default)
    {
        await using var context = await _factory.CreateDbContextAsync(cancellationToken);
        
        var receipt = new Receipt
        {
            ReceiptType = ReceiptType.XReport,
            DeviceId = driver.CurrentDevice.Id,
            Payment = null,
            DeviceSerialNumber = driver.SerialNumber,
            Status = ReceiptSyncStatus.Processing,
            ReceiptGoods = null,
            PatientId = null,
            CreatedById = _applicationContext.User?.Id ?? 0,
            CreatedAt =  DateTimeOffset.Now,
        };

        context.Receipts.Add(receipt);

        await context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// The sum goes into ServiceReceiptSum while Payment stays null, which is where ReceiptDto
    /// reads it from.
    /// </summary>
    public async Task ServiceReceiptAsync(
        IDriver driver,
        double sum,
        CancellationToken cancellationToken = default)
    {
        await using var context = await _factory.CreateDbContextAsync(cancellationToken);

        var receipt = new Receipt
        {
            ReceiptType = ReceiptType.ServiceReceipt,
            DeviceId = driver.CurrentDevice.Id,
            Payment = null,
            ServiceReceiptSum = sum,
            DeviceSerialNumber = driver.SerialNumber,
            Status = ReceiptSyncStatus.Processing,
            ReceiptGoods = null,
            PatientId = null,
            CreatedById = _applicationContext.User?.Id ?? 0,
            CreatedAt = DateTimeOffset.Now,
        };
        
        context.Receipts.Add(receipt);
        await context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Assign flag to task that it is processed
    /// </summary>
    public async Task<Receipt?> SetStatusAsync(PaymentTask task, ReceiptSyncStatus syncStatus, CancellationToken cancellationToken = default)
    {
        // Picks the newest receipt for the task's booking in the same direction, sale or return,
        // and ORs the flag into it.
        await using var context = await _factory.CreateDbContextAsync(cancellationToken);
        
        var receipts = await context.Receipts
            .Where(x => x.BookingId == task.Receipt.BookingId && x.IsReturn == task.Receipt.IsReturn)
            .OrderByDescending(x => x.Id)
            .ToListAsync(cancellationToken);
        
        // The second sort is stable, so rows with equal CreatedAt keep the descending-Id order and
        // the higher Id wins.
        var target = receipts
            .OrderByDescending(x => x.CreatedAt)
            .FirstOrDefault();

        if (target is null)
        {
            return null;
        }

        // Bitwise OR keeps flags set earlier, and setting the same flag twice leaves Status
        // unchanged.
        target.Status |= syncStatus;

        await context.SaveChangesAsync(cancellationToken);

        return target;
    }

    /// <summary>
    /// Delegates to the id-based overload, so the receipt is reloaded in a fresh context and the
    /// instance passed in is not modified.
    /// </summary>
    public async Task<Receipt?> SetStatusAsync(Receipt receipt, ReceiptSyncStatus syncStatus, DriverPaymentResult? driverPaymentResult = null, CancellationToken cancellationToken = default) =>
        await SetStatusAsync(receipt.Id, syncStatus, driverPaymentResult, cancellationToken);

    /// <summary>
    /// Unlike SetStatusAsync, this assigns the flag outright and clears every other flag the
    /// receipt had; it returns null when no receipt has this id.
    /// </summary>
    public async Task<Receipt?> ResetStatusAsync(int receiptId, ReceiptSyncStatus syncStatus, CancellationToken cancellationToken = default)
    {
        await using var context = await _factory.CreateDbContextAsync(cancellationToken);
        
        var target = await context.Receipts
            .FirstOrDefaultAsync(x => x.Id == receiptId, cancellationToken);
        
        if (target is null) return null;

        target.Status = syncStatus;

        await context.SaveChangesAsync(cancellationToken);

        return target;
    }
    
    public async Task<Receipt?> SetStatusAsync(int receiptId, ReceiptSyncStatus syncStatus, DriverPaymentResult? driverPaymentResult = null, CancellationToken cancellationToken = default)
    {
        await using var context = await _factory.CreateDbContextAsync(cancellationToken);
        
        var target = await context.Receipts
            .FirstOrDefaultAsync(x => x.Id == receiptId, cancellationToken);

        if (target is null)
        {
            return null;
        }

        // ORs the flag in, then copies fiscal details from the driver result when one is given.
        target.Status |= syncStatus;
        
        if (driverPaymentResult is not null)
        {
            // CheckId keeps its stored value when the result has none, but the other five fields
            // are overwritten even with null.
            target.CheckId = driverPaymentResult.CheckId ?? target.CheckId;
            target.VchasnoId = driverPaymentResult.VchasnoId;
            target.Tag = driverPaymentResult.Tag;
            target.DalsanorReceiptNumber = driverPaymentResult.DalsanorReceiptNumber;
            target.CheckUrl = driverPaymentResult.CheckUrl;
            target.FiscalNumber = driverPaymentResult.FiscalNumber;
        }
        
        await context.SaveChangesAsync(cancellationToken);
        
        return target;
    }

    /// <summary>
    /// Creates a new sale or return row from the task's receipt data and fiscal fields, and saves
    /// it with the given status.
    /// </summary>
    public async Task<Receipt> SaveAsync(
        PaymentTask task,
        IDriver driver,
        ReceiptSyncStatus syncStatus,
        CancellationToken cancellationToken = default
    )
    {
        var entity = task.Receipt;

        // A missing check id is stored as 0, CreatedBy is an empty string, and goods are copied
        // into new ReceiptGood entities rather than reused from the task.
        var receipt = new Receipt
        {
            BookingId = entity.BookingId,
            PatientId = entity.PatientId,
            CreatedBy = "",
            OperationId = entity.OperationId,
            VchasnoId = task.VchasnoId,
            CreatedById = task.UserId,
            DeviceId = driver.CurrentDevice.Id,
            IsReturn = entity.IsReturn,
            ContractorId = entity.ContractorId,
            FiscalNumber = task.FiscalNumber,
            CheckUrl = task.QrCodeLink,
            Tag = task.VchasnoReceiptKey,
            DalsanorReceiptNumber = task.DalsanorReceiptNumber,
            Status = syncStatus,
            DeviceSerialNumber = driver.SerialNumber,
            ReceiptType = ReceiptType.Receipt,
            CheckId = task.CheckId ?? default(int),
            Payment = entity.ReceiptPayment,
            Email = entity.Email,
            CreatedAt = DateTimeOffset.Now,
            ReceiptGoods = entity.Goods.ConvertAll<ReceiptGood>(s => new ReceiptGood
            {
                Code = s.Code,
                Cost = s.Cost,
                Count = s.Count,
                Discount = s.Discount,
                Name = s.Name,
                Tax = s.Tax,
            })
        };

        // The context opens only after the entity is fully built, and the entity just saved is
        // returned to the caller.
        await using var context = await _factory.CreateDbContextAsync(cancellationToken);

        context.Receipts.Add(receipt);
        await context.SaveChangesAsync(cancellationToken);

        return receipt;
    }
}
