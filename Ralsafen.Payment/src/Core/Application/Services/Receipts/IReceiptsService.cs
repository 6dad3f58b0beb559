/*
 * Receipt operations that work either through an IDriver or on stored receipts. They cover saving
 * a PaymentTask as a Receipt with a sync status, validating a task, resetting a status, listing
 * receipts page by page, and running shifts, service receipts and X and Z reports.
 */
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Ralsafen.Payment.Services;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.Payment.Core.Application.Services.Receipts
{
    public interface IReceiptsService
    {
        public Task<List<ReceiptDto>> GetAll(IDriver driver, int page = 1);
        public Task OpenShiftAsync(IDriver driver, CancellationToken cancellationToken = default);
        public Task<Receipt?> ResetStatusAsync(int receiptId, ReceiptSyncStatus syncStatus, CancellationToken cancellationToken = default);
        public Task<Receipt> SaveAsync(PaymentTask task, IDriver driver, ReceiptSyncStatus syncStatus, CancellationToken cancellationToken = default);
        public Task ServiceReceiptAsync(IDriver driver, double sum, CancellationToken cancellationToken = default);
        /// <summary>
        /// A status can be set from the task, the Receipt entity or a receipt id. The last two can
        /// also take a DriverPaymentResult, and all three may return null.
        /// </summary>
        public Task<Receipt?> SetStatusAsync(PaymentTask task, ReceiptSyncStatus syncStatus, CancellationToken cancellationToken = default);
        public Task<Receipt?> SetStatusAsync(Receipt receipt, ReceiptSyncStatus syncStatus, DriverPaymentResult? driverPaymentResult = null, CancellationToken cancellationToken = default);
        public  Task<Receipt?> SetStatusAsync(int receiptId, ReceiptSyncStatus syncStatus, DriverPaymentResult? driverPaymentResult = null, CancellationToken cancellationToken = default);
        public Task<Receipt> ValidateAsync(PaymentTask task, CancellationToken cancellationToken = default);
        public Task XReportAsync(IDriver driver, CancellationToken cancellationToken = default);
        public Task ZReportAsync(IDriver driver, CancellationToken cancellationToken = default);
    }
}
