/*
 * Reads one page of receipts for reports, optionally limited to one device. Each row is projected
 * into a ReportDto inside the query, so only the listed columns are selected and no entities are
 * tracked.
 */
namespace Ralsafen.Payment.Core.Application.Modules.Reports;
using Ralsafen.Payment.Data;
using Ralsafen.Payment.Data.Entities;
using Microsoft.EntityFrameworkCore;

public class ReportQueryService : IReportQueryService
{
    private readonly IDbContextFactory<PaymentDatabaseContext> _factory;

    public ReportQueryService(IDbContextFactory<PaymentDatabaseContext> factory)
    {
        _factory = factory;
    }

    public async Task<List<ReportDto>> GetAllAsync(
        int? driverId = null,
        int page = 1,
        int size = 50,
        CancellationToken cancellationToken = default)
    {
        await using var db = await _factory.CreateDbContextAsync(cancellationToken);

        var query = db.Receipts.AsQueryable();

        if (driverId.HasValue)
        {
            // The driver id filters on the receipt's DeviceId column.
            query = query.Where(x => x.DeviceId == driverId);
        }

        var items = await query
            .OrderByDescending(x => x.Id)
            .Skip((page - 1) * size)
            .Take(size)
            .Select(x => new ReportDto
            {
                Id = x.Id,
                BookingId = x.BookingId,
                CheckId = x.CheckId,
                CheckUrl = x.CheckUrl,
                CreatedAt = x.CreatedAt,
                CreatedBy = x.CreatedBy,
                CreatedById = x.CreatedById,
                DeviceId = x.DeviceId,
                DeviceSerialNumber = x.DeviceSerialNumber,
                Email = x.Email,
                FiscalNumber = x.FiscalNumber,
                IsReturn = x.IsReturn,
                Name = x.Name,
                PatientId = x.PatientId,
                Payment = x.Payment,
                ReceiptType = x.ReceiptType,
                ServiceReceiptSum = x.ServiceReceiptSum,
                Tag = x.Tag,
                VchasnoId = x.VchasnoId
            })
            .ToListAsync(cancellationToken);

        return items;
    }
}
