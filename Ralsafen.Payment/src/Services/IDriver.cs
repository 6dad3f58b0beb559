/*
 * Declares a disposable fiscal driver contract that exposes device identity and counters as
 * properties, plus asynchronous shift control, receipt and report printing, and connection checks.
 */
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.Payment.Services;

public interface IDriver: IDisposable
{
    string SerialNumber { get; }
    double SmenNum { get; }
    double LastReceiptNum { get; }
    Device CurrentDevice { get; }
    double Card { get; }


    Task<DriverResult> GetLastDriverResult();
    Task<ShiftStatus> GetShiftStatus();
    Task<DriverResult> OpenShift();

    /// <summary>
    /// Print is the only member here that accepts a cancellation token, and it returns a
    /// payment-specific result.
    /// </summary>
    Task<DriverPaymentResult> Print(PaymentTask task, PrintingOptions options, CancellationToken cancellationToken = default);
    Task<DriverResult> PrintDuplicateReceipt();

    Task<DriverResult> PrintNullReceipt();
    /// <summary>
    /// isFull as passed through chooses between the two forms of the periodic report.
    /// </summary>
    Task<DriverResult> PrintPeriodicReport(DateTime from, DateTime to, bool isFull);
    /// <summary>
    /// The report kind is chosen by an integer type whose values this interface leaves undefined.
    /// </summary>
    Task<DriverResult> PrintReport(int type);
    Task<DriverResult> PrintXReport();

    Task<DriverResult> PrintZReport();
    Task<DriverResult> ServiceReceipt(double sum);
    /// <summary>
    /// Start and ValidateConnection report only a bool, not a DriverResult.
    /// </summary>
    Task<bool> Start();
    Task<bool> ValidateConnection();
}
