// ReSharper disable InconsistentLogPropertyNaming

using System.Collections.Concurrent;
using Ralsafen.Payment.Core.Extensions;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Ralsafen.Payment.Services;
using Microsoft.Extensions.Logging;
using IDriver = Ralsafen.Payment.Services.IDriver;

namespace Ralsafen.Payment.Core.Application.Driver
{
	public partial class DefaultDriver : IDriver
	{
        /// <summary>
        /// Drives one fiscal device through a provider built from its Device record and, when the
        /// device has a PosTerminalId, a payment terminal through IPosTerminalCommands. The report
        /// and receipt methods each forward one provider call and turn a false result into the
        /// provider's GetFailed result. Print builds a fiscal receipt in this order: open, items,
        /// card, cashless, cash, close. Any failed step voids the open receipt and returns the
        /// failure with the task. A terminal sale made during Print is force-cancelled if a later
        /// fiscal step fails or throws, and Dispose releases the provider once and clears it.
        /// </summary>
        private bool disposed;
        private readonly SemaphoreSlim _semaphore = new(1, 1);
        public Device CurrentDevice { get; }
        /// <summary>
        /// True when the device record carries a terminal id; Print also requires
        /// options.UsePosTerminal before it involves the terminal.
        /// </summary>
        private bool UsePosTerminal => CurrentDevice.PosTerminalId.HasValue;
        /// <summary>
        /// Reads .Value directly, so it throws InvalidOperationException when PosTerminalId is
        /// null; Print reads it only on paths reached through the UsePosTerminal branch.
        /// </summary>
        public int TargetPosTerminalId => CurrentDevice.PosTerminalId.Value;

        /// <summary>
        /// Nullable because Disposing sets it to null after disposing the provider.
        /// </summary>
        private IArtsoftProvider? _driver;
        private readonly IPosTerminalCommands _posTerminalCommands;
        private readonly ILogger<DefaultDriver> _logger;
        public DefaultDriver(
            Device device,
            IArtsoftProviderFactory artsoftProviderFactory,
            IPosTerminalCommands posTerminalCommands,
            ILoggerFactory loggerFactory)
        {
            CurrentDevice = device;
            _driver = artsoftProviderFactory.Create(device);
            _posTerminalCommands = posTerminalCommands;
            _logger = loggerFactory.CreateLogger<DefaultDriver>();
        }
        /// <summary>
        /// Prefers the provider's serial number and falls back to the device name when that is null
        /// or empty, so SN "" and Name "Till A" give "Till A".
        /// </summary>
        public string? SerialNumber => string.IsNullOrEmpty(_driver?.SN) ? CurrentDevice?.Name : _driver?.SN;
        public double Cash => _driver.Cash;
        public double Card => _driver.Card;
        public double LastReceiptNum => _driver.LastReceiptNum;
        public double SmenNum => _driver.SmenNum;
        /// <summary>
        /// Reports success without calling the provider, so no shift-opening command is sent.
        /// </summary>
        public Task<DriverResult> OpenShift()
        {
            return Task.FromResult(DriverResult.Successed());
        }

        /// <summary>
        /// Starts the terminal first when one is configured; if that fails, returns false without
        /// starting the provider, otherwise the result is the provider's Start.
        /// </summary>
        public async Task<bool> ValidateConnection()
        {
            if (CurrentDevice.PosTerminalId.HasValue)
            {
                var result = await _posTerminalCommands.StartAsync(CurrentDevice.PosTerminalId.Value);
                if (!result)
                {
                    return false;
                }
            }
            return _driver.Start();
        }

        public async Task<bool> Start()
        {
            return await ValidateConnection();
        }

        /// <summary>
        /// Snapshots the provider's counters; Cash and Card are doubles on the provider and are
        /// cast to decimal here.
        /// </summary>
        public Task<ShiftStatus> GetShiftStatus()
        {
            return Task.FromResult<ShiftStatus>(new()
            {
                Cash = (decimal)_driver.Cash,
                Card = (decimal)_driver.Card,
                ShiftNumber = _driver.SmenNum,
                LastReceiptNumber = _driver.LastReceiptNum
            });
        }

        /// <summary>
        /// Unlike PrintNullReceipt, checks first that the provider status is Openned and returns
        /// the provider failure without printing when it is not.
        /// </summary>
        public Task<DriverResult> NullReceipt()
        {
            if (_driver.DriverStatus != DriverStatus.Openned)
            {
                return Task.FromResult(_driver.GetFailed());
            }

            if (_driver.printNullReceipt())
            {
                return Task.FromResult(DriverResult.Successed());
            }

            return Task.FromResult(_driver.GetFailed());
        }

        /// <summary>
        /// Uses the same Openned guard as NullReceipt before printing.
        /// </summary>
        public Task<DriverResult> PrintZReport()
        {
            if (_driver.DriverStatus != DriverStatus.Openned)
            {
                return Task.FromResult(_driver.GetFailed());
            }
            if (_driver.printZReport())
            {
                return Task.FromResult(DriverResult.Successed());
            }

            return Task.FromResult(_driver.GetFailed());
        }

        public Task<DriverResult> PrintXReport()
        {
            if (_driver.DriverStatus != DriverStatus.Openned)
            {
                return Task.FromResult(_driver.GetFailed());
            }
            if (!_driver.printXReport())
            {
                return Task.FromResult(_driver.GetFailed());
            }

            return Task.FromResult(DriverResult.Successed());
        }

        /// <summary>
        /// Prints without the status check that NullReceipt makes.
        /// </summary>
        public Task<DriverResult> PrintNullReceipt()
        {
            if (!_driver.printNullReceipt())
            {
                return Task.FromResult(_driver.GetFailed());
            }
            return Task.FromResult(DriverResult.Successed());
        }

        public Task<DriverResult> PrintDuplicateReceipt()
        {
            if (!_driver.printDuplicateReceipt())
            {
                return Task.FromResult(_driver.GetFailed());
            }
            return Task.FromResult(DriverResult.Successed());
        }

        public Task<DriverResult> PrintPeriodicReport(DateTime from, DateTime to, bool isFull)
        {
            // The driver takes a 1 when isFull is false and a 0 when it is true. Dates use the
            // ddMMyy format, so the first of March 2024 becomes "010324".
            if (!_driver.printPeriodicReport(!isFull ? 1 : 0, from.ToString("ddMMyy"), to.ToString("ddMMyy")))
            {
                return Task.FromResult(_driver.GetFailed());
            }

            return Task.FromResult(DriverResult.Successed());
        }

        /// <summary>
        /// Runs no operation and returns whatever the provider's GetFailed reports for its current
        /// state.
        /// </summary>
        public Task<DriverResult> GetLastDriverResult()
        {
            
            return Task.FromResult(_driver.GetFailed());
        }

        /// <summary>
        /// Passes the report type through unchanged, so its meaning is left to the provider.
        /// </summary>
        public Task<DriverResult> PrintReport(int type)
        {
            if (!_driver.printReport(type))
            {
                return Task.FromResult(_driver.GetFailed());
            }
            return Task.FromResult(DriverResult.Successed());
        }
        /// <summary>
        /// SkipEnabledCheck makes the generated methods skip their own IsEnabled guard before
        /// logging.
        /// </summary>
        [LoggerMessage(1, LogLevel.Warning, "[{Operation}] Got error from artsoftDriver: {Result}", SkipEnabledCheck = true)]
        private partial void LogDriverError(string operation, DriverResult result);
        [LoggerMessage(2, LogLevel.Information, "Begin printing receipt", SkipEnabledCheck = true)]
        private partial void LogBegin();

        [LoggerMessage(3, LogLevel.Information, "payments:{Payment}", SkipEnabledCheck = true)]
        private partial void LogPayments(ReceiptPayment payment);

        [LoggerMessage(4, LogLevel.Information, "Printing item: {Good}", SkipEnabledCheck = true)]
        private partial void LogGood(GambitReceiptGood good);

        [LoggerMessage(5, LogLevel.Information, "Printing - success", SkipEnabledCheck = true)]
        private partial void LogSuccess();

        [LoggerMessage(6, LogLevel.Error, "Error", SkipEnabledCheck = true)]
        private partial void LogEx(Exception ex);

        /// <summary>
        /// Reads the provider's failure once, logs it under the operation name and returns that
        /// same value, so callers can hand it back unchanged.
        /// </summary>
        private DriverResult LogDriverError(string operation)
        {
            var ret = _driver.GetFailed();
            LogDriverError(operation, ret);
            return ret;
        }
        /// <summary>
        /// Cancellation is checked only up to the card step. A throw from
        /// ThrowIfCancellationRequested lands in the catch below, which voids the receipt and
        /// cancels any terminal sale. Every error path returns the original task; only a successful
        /// close adds payment information and the receipt number.
        /// </summary>
        public async Task<DriverPaymentResult> Print(PaymentTask task, PrintingOptions options, CancellationToken cancellationToken = default)
        {
            // Set only when the terminal branch runs; CloseTransactionWhenError uses it to decide
            // whether there is a terminal sale to cancel.
            PosTerminalOperationResult? posTerminalOperationResult = null;
            // The scope tags every log entry of this call with device, booking and return flag,
            // and it ends when the method returns.
            using var _ = _logger.BeginScope(
                "Device:{DeviceId} => New receipt for Booking={BookingId}; IsReturn:{IsReturn}",
                CurrentDevice.Id,
                task.Receipt.BookingId,
                task.Receipt.IsReturn
            );
            try
            {
                var receipt = task.Receipt;
                LogBegin();
                // The cashier name falls back to a fixed default when options.Cashier is null. If
                // opening fails, printRecVoid is still called before returning.
                if (!_driver.beginFiscalReceipt(receipt.CheckType(), options.Cashier ?? "Касир 1"))
                {
                    var result = LogDriverError("beginFiscalReceipt");
                    _driver.printRecVoid();
                    return new(task, result);
                }
                cancellationToken.ThrowIfCancellationRequested();
                LogPayments(receipt.ReceiptPayment);
                foreach (var good in receipt.Goods)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    LogGood(good);
                    // The discount is passed as a negative total, so Discount 5 and Count 2 give
                    // -10. Items without a classic tax use the device default.
                    if (!_driver.printRecItem(good.Name, (double)good.Cost, (double)good.Count, good.Tax.Classic ?? CurrentDevice.DefaultTax, (double)(good.Discount * good.Count * -1), 0))
                    {
                        var result = LogDriverError("printRecItem");
                        _driver.printRecVoid();
                        return new(task, result);
                    }
                }
                var payment = receipt.ReceiptPayment;

                // There are four cases. A sale whose original payment was a preauth is closed with
                // that payment's data, and a return of a non-preauth payment is closed with the
                // original data. Other sales, and returns of a preauth with an Rrn, run a new
                // terminal operation. Everything else, including every case with the terminal off,
                // prints a plain card total with code 3.
                if (payment.Card != decimal.Zero)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Платеж закрывается в эквайренге
                    if (UsePosTerminal && options.UsePosTerminal && !receipt.IsReturn && receipt.OriginalPaymentInformation?.Kind == PaymentOperationKind.Preauth)
                    {
                        if (!_driver.printRecTotalCard(payment.Card, receipt.OriginalPaymentInformation))
                        {
                            var result = LogDriverError("printRecTotalCard");
                            _driver.printRecVoid();
                            return new(task, result);
                        }
                    }
                    else if (UsePosTerminal && options.UsePosTerminal && receipt.IsReturn && receipt.OriginalPaymentInformation is not null && receipt.OriginalPaymentInformation.Kind != PaymentOperationKind.Preauth)
                    {
                        if (!_driver.printRecTotalCard(payment.Card, receipt.OriginalPaymentInformation))
                        {
                            var result = LogDriverError("printRecTotalCard");
                            _driver.printRecVoid();
                            return new(task, result);
                        }
                    }
                    // Операция будет проводиться через эквайринг
                    else if (UsePosTerminal && options.UsePosTerminal && (!receipt.IsReturn || !string.IsNullOrEmpty(receipt.OriginalPaymentInformation?.Rrn)))
                    {
                        // The device merchant id is written onto the receipt before the terminal
                        // command runs, and the command receives this same task.
                        if (!string.IsNullOrEmpty(CurrentDevice.MerchantId))
                        {
                            task.Receipt.MerchantId = CurrentDevice.MerchantId;
                        }

                        posTerminalOperationResult = await _posTerminalCommands.ExecuteAsync(
                            new PosTransactionCommand(
                                CurrentDevice,
                                payment.Card,
                                task,
                                TargetPosTerminalId
                            ), cancellationToken);
                        // The fiscal driver's error is logged; the terminal's error is returned.
                        if (!posTerminalOperationResult.IsSuccess)
                        {
                            LogDriverError("_posTerminalCommands.SaleAsync");
                            var result = new DriverResult(false, ErrorText: posTerminalOperationResult.ErrorMessage);
                            _driver.printRecVoid();
                            return new(task, result);
                        }
                        else
                        {
                            var transaction = posTerminalOperationResult.PosTransaction!;
                            if (!_driver.printRecTotalCard(payment.Card, transaction))
                            {
                                var result = LogDriverError("printRecTotalCard");
                                // Cancels the terminal sale with a default token, so the caller's
                                // token cannot interrupt the rollback; the receipt is voided
                                // afterwards.
                                await _posTerminalCommands.ForceCancelAsync(new PosCancelCommand(CurrentDevice, posTerminalOperationResult.PosTransaction, TargetPosTerminalId), default);
                                _driver.printRecVoid();
                                return new(task, result);
                            }
                        }                    
                        
                    }
                    else
                    {
                        if (!_driver.printRecTotal((double)payment.Card, 3))
                        {
                            var result = LogDriverError("printRecTotal:Card");
                            _driver.printRecVoid();
                            return new(task, result);
                        }
                    }
                }


                // Online, cashless and account amounts are summed in decimal and printed as one
                // total with code 2, and only when positive: 100 online plus 50 account gives 150.
                var cashlesslAmount = (double)(payment.Online + payment.Cashless + payment.Account);
                if (cashlesslAmount > 0)
                {
                    if (!_driver.printRecTotal(cashlesslAmount, 2))
                    {
                        var result = LogDriverError("printRecTotal:Cashless");
                        // The terminal payment is cancelled, so the failure is returned even when
                        // the void fails too.
                        await CloseTransactionWhenError();
                        _driver.printRecVoid();
                        return new(task, result);
                    }
                }

                // Cash uses a non-zero test, so unlike the cashless sum a negative amount is still
                // printed.
                if (payment.Cash != decimal.Zero)
                {
                    if (!_driver.printRecTotal((double)payment.Cash, 0))
                    {
                        var result = LogDriverError("printRecTotal:Cash");
                        await CloseTransactionWhenError();
                        _driver.printRecVoid();
                        return new(task, result);
                    }
                }

                if (_driver.endFiscalReceipt())
                {
                    LogSuccess();
                    // Returns a copy of the task whose ResultPaymentInformation holds the terminal
                    // transaction when a terminal sale succeeded. Card totals closed with original
                    // payment data leave it null.
                    return new DriverPaymentResult(
                        task with
                        {
                            ResultPaymentInformation = posTerminalOperationResult is not null && posTerminalOperationResult.IsSuccess ?
                                new GambitPaymentInformation(posTerminalOperationResult.PosTransaction!) : null
                        },
                        DriverResult.Successed(),
                        _driver.LastReceiptNum
                    );
                }

                {
                    // Reached only when endFiscalReceipt fails; an approved terminal sale is
                    // cancelled before the receipt is voided.
                    var error = LogDriverError("endFiscalReceipt");
                    await CloseTransactionWhenError();
                    _driver.printRecVoid();

                    return new(task, error);
                }
            }
            catch (Exception ex)
            {
                LogEx(ex);
                DriverResult? error = null;
                // If voiding fails, that failure is kept and endFiscalReceipt is tried to close
                // the receipt. Otherwise the returned result is read from the provider after the
                // void.
                if (!_driver.printRecVoid())
                {
                    error = _driver.GetFailed();
                    _driver.endFiscalReceipt();
                }
                await CloseTransactionWhenError();
                return new(task, error ?? _driver.GetFailed());
            }

            // This local function sees posTerminalOperationResult as assigned so far and does
            // nothing when no terminal operation ran. It cancels with a default token, independent
            // of the caller's cancellation.
            async Task CloseTransactionWhenError()
            {
                if (posTerminalOperationResult is not null)
                {
                    await _posTerminalCommands.ForceCancelAsync(new PosCancelCommand(CurrentDevice, posTerminalOperationResult.PosTransaction, TargetPosTerminalId), default);
                }
            }
        }

        /// <summary>
        /// Suppresses finalization, then releases resources; the disposed flag makes repeated calls
        /// return without doing anything.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Disposing();
        }

        private void Disposing()
        {
            if (disposed)
            {
                return;
            }
            _semaphore.Dispose();
            _driver.Dispose();
            _driver = null;
            disposed = true;
        }

        /// <summary>
        /// Forwards the amount to the provider's printRecCash and maps false to the provider's
        /// failure result.
        /// </summary>
        public Task<DriverResult> ServiceReceipt(double sum)
        {
            if (!_driver.printRecCash(sum))
            {
                return Task.FromResult(_driver.GetFailed());
            }
            return Task.FromResult(DriverResult.Successed());
        }
        
    }
}
