/*
 * Runs operations through an IDriver passed on each call. ExecuteAsync processes a PaymentTask
 * with OrderOptions and returns an OrderResult. The other methods cover shifts, service receipts,
 * X, Z, periodic and numbered reports, and duplicate and null receipts, each returning a
 * DriverResult.
 */
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Ralsafen.Payment.Services;
using System;
using System.Threading;
using System.Threading.Tasks;


namespace Ralsafen.Payment.Core.Application.Services.Order
{
    public interface IOrderService
    {
        Task<OrderResult> ExecuteAsync(IDriver driver, PaymentTask paymentTask, OrderOptions events, CancellationToken cancellationToken = default);
        Task<DriverResult> OpenShift(IDriver driver);
        Task<DriverResult> OpenShift(IDriver driver, string name);
        Task<DriverResult> ServiceReceipt(IDriver driver, double sum);
        Task<DriverResult> XReport(IDriver driver);
        Task<DriverResult> ZReport(IDriver driver);
        Task<DriverResult> PrintPeriodicReport(IDriver driver, DateTime from, DateTime to, bool isFull);
        Task<DriverResult> PrintDuplicateReceipt(IDriver driver);
        Task<DriverResult> PrintNullReceiptAsync(IDriver driver);
        Task<DriverResult> PrintReport(IDriver driver, int type);
    }
}
