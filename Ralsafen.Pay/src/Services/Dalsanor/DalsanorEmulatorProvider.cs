/*
 * Implements the driver interface with no device behind it: most calls succeed at once, a few
 * after a fixed delay, and calls that produce a receipt or report only raise a receipt counter. A
 * single open-shift flag links the calls. Start or OpenShift sets it, Print and PrintZReport need
 * it, and PrintZReport clears it, so the working order is Start, any number of Print calls,
 * PrintZReport, then OpenShift to begin again. GetShiftStatus reports fixed values and reflects
 * neither the counter nor the flag.
 */
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Ralsafen.Payment.Services;

namespace Ralsafen.Pay.Services.Dalsanor
{
    internal sealed class DalsanorEmulatorProvider(Device device) : IDriver
    {
        public Device CurrentDevice { get; } = device;
        /// <summary>
        /// Has no setter and no initializer, so it stays 0.
        /// </summary>
        public double SmenNum { get; }
        public double LastReceiptNum { get; private set; }
        public double Card { get; private set; }
        public string SerialNumber { get; } = "dalsanor-emulator";

        /// <summary>
        /// Set by Start and OpenShift and cleared by PrintZReport; Print and PrintZReport refuse while
        /// it is false.
        /// </summary>
        private bool _isOpenned;

        public void Dispose()
        {
        }

        /// <summary>
        /// Always reports success, and Start and ValidateConnection always return true, so
        /// ProviderFactory never reaches its failure branch that reads this result for this driver.
        /// </summary>
        public Task<DriverResult> GetLastDriverResult() => Task.FromResult(DriverResult.Successed());

        public Task<ShiftStatus> GetShiftStatus()
        {
            // The same fixed figures are returned on every call; only OpenedAt changes, taking the
            // current local time.
            return Task.FromResult(new ShiftStatus()
            {
                Card = 0,
                Cash = 0,
                LastReceiptNumber = 0,
                OpenedAt = DateTime.Now,
                ShiftNumber = 1
            });
        }

        /// <summary>
        /// Opens the shift as Start does, so a shift closed by a Z report can be opened again.
        /// </summary>
        public Task<DriverResult> OpenShift()
        {
            // A second open without a Z report in between is refused with code 400.
            if (_isOpenned)
                return Task.FromResult(DriverResult.Failed(400, "Already openned", 400));
            _isOpenned = true;
            return Task.FromResult(DriverResult.Successed());
        }

        public async Task<DriverPaymentResult> Print(PaymentTask task, PrintingOptions options, CancellationToken cancellationToken = default)
        {
            if (!_isOpenned)
            {
                return new DriverPaymentResult(task, DriverResult.Failed(400, "Shift is not openned", 400));
            }
            await Task.Delay(5000);
            // The counter rises only after the five-second wait. Each success carries a fresh GUID
            // string as its last argument.
            LastReceiptNum++;
            return new DriverPaymentResult(task, DriverResult.Successed(), null, null, Guid.NewGuid().ToString());
        }

        public Task<DriverResult> PrintDuplicateReceipt() => Task.FromResult(DriverResult.Successed());
        public Task<DriverResult> PrintNullReceipt()
        {
            LastReceiptNum++;
            return Task.FromResult(DriverResult.Successed());
        }

        public Task<DriverResult> PrintPeriodicReport(DateTime from, DateTime to, bool isFull) => Task.FromResult(DriverResult.Successed());
        public Task<DriverResult> PrintReport(int type)
        {
            LastReceiptNum++;
            return Task.FromResult(DriverResult.Successed());
        }

        public Task<DriverResult> PrintXReport()
        {
            LastReceiptNum++;
            return Task.FromResult(DriverResult.Successed());
        }
        public async Task<DriverResult> PrintZReport()
        {
            if (!_isOpenned)
            {
                return DriverResult.Failed(400, "Shift is not openned", 400);
            }
            LastReceiptNum++;
            // The flag is cleared before the one-second wait, so a Print arriving during that wait
            // is already refused.
            _isOpenned = false;
            await Task.Delay(1000);
            return DriverResult.Successed();
        }

        public Task<DriverResult> ServiceReceipt(double sum)
        {
            LastReceiptNum++;
            return Task.FromResult(DriverResult.Successed());
        }

        public async Task<bool> Start()
        {
            // Start always succeeds and opens the shift. A driver started through ProviderFactory
            // therefore already has an open shift, and an OpenShift call straight after fails with
            // "Already openned".
            await Task.Delay(1000);
            _isOpenned = true;
            return true;
        }

        public async Task<bool> ValidateConnection()
        {
            // Unlike Start, this leaves the shift flag untouched, so a driver that was only
            // validated still refuses Print.
            await Task.Delay(1000);
            return true;
        }
    }
}
