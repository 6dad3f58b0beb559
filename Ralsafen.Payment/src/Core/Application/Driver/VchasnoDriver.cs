/*
 * Implements IDriver on top of a Vchasno cash register provider and calls the sync service around
 * most operations. The public constructor resolves the receipt factory, database context factory
 * and Gambit HTTP client from the service provider, and builds a VchasnoProviderFactory from the
 * device. The private constructor uses that factory to create the sync service and the provider,
 * which the primary constructor stores. Shift and report calls act on the register first and sync
 * afterwards, while Print and ServiceReceipt sync before acting.
 */
using Kasa.Vchasno.Client.Models;
using Kasa.Vchasno.Client.Models.Requests;
using Kasa.Vchasno.Client.Models.Responses;
using Ralsafen.Payment.Core.Application.Context;
using Ralsafen.Payment.Core.Application.HttpClients;
using Ralsafen.Payment.Core.Application.Services.Vchasno;
using Ralsafen.Payment.Core.Application.Services.Vchasno.ReceiptFactory;
using Ralsafen.Payment.Data;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Ralsafen.Payment.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.Payment.Core.Application.Driver
{
    public sealed class VchasnoDriver(
        Device device,
        IVchasnoReceiptFactory vchasnoReceiptFactory,
        VchasnoProviderFactory vchasnoProviderFactory,
        IVchasnoSyncService vchasnoSyncService,
        IVchasnoProvider vchasnoProvider) : IDriver
    {
        private readonly VchasnoProviderFactory _vchasnoProviderFactory = vchasnoProviderFactory;
        private readonly IVchasnoProvider _vchasnoProvider = vchasnoProvider;
        private readonly IVchasnoSyncService _vchasnoSyncService = vchasnoSyncService;
        private readonly IVchasnoReceiptFactory _vchasnoReceiptFactory = vchasnoReceiptFactory;

        public VchasnoDriver(
            Device device,
            IServiceProvider serviceProvider
            ) : this(device,
                serviceProvider.GetRequiredService<IVchasnoReceiptFactory>(),
                new(device),
                serviceProvider.GetRequiredService<IDbContextFactory<PaymentDatabaseContext>>(),
                serviceProvider.GetRequiredService<GambitHttpClient>()
                )
        {
        }

        private VchasnoDriver(
            Device device,
            IVchasnoReceiptFactory vchasnoReceiptFactory,
            VchasnoProviderFactory vchasnoProviderFactory,
            IDbContextFactory<PaymentDatabaseContext> dbContextFactory,
            GambitHttpClient gambitHttpClient)
            : this(
                  device,
                  vchasnoReceiptFactory,
                  vchasnoProviderFactory,
                  vchasnoProviderFactory.CreateSyncService(dbContextFactory, gambitHttpClient),
                  vchasnoProviderFactory.Create())
        {
        }

        /// <summary>
        /// The serial number is the device's Name.
        /// </summary>
        public string SerialNumber => CurrentDevice.Name;

        public Device CurrentDevice { get; } = device;

        /// <summary>
        /// These have no setter or initializer here, so they always read 0.
        /// </summary>
        public double SmenNum { get; }
        public double LastReceiptNum { get; }
        public double Card { get; }

        /// <summary>
        /// Disposes the provider factory that created the provider and the sync service.
        /// </summary>
        public void Dispose()
        {
            _vchasnoProviderFactory.Dispose();
        }

        public async Task<DriverResult> OpenShift()
        {
            var result = await _vchasnoProvider.OpenShiftAsync();
            await _vchasnoSyncService.SyncAsync();

            return DriverResult.FromVchasno(result);
        }

        public async Task<ShiftStatus> GetShiftStatus()
        {
            var status = await _vchasnoProvider.StatusAsync();
            // Without a status the Work screen keeps the totals it shows.
            if (status?.Info is null) return null!;
            // Maps the register's Safe amount to Cash and its OpenedAt time to the shift status.
            return new ShiftStatus
            {
                Cash = status.Info.Safe,
                OpenedAt = status.Info.OpenedAt !
            };
        }
        public async Task<DriverPaymentResult> Print(PaymentTask task, PrintingOptions options, CancellationToken cancellationToken = default)
        {
            await _vchasnoSyncService.SyncAsync();
            var receipt = _vchasnoReceiptFactory.Create(task, CurrentDevice);

            DriverResult result;

            Response<ReceiptResponse> response;

            // Return receipts go to ReturnAsync and all others to SaleAsync, both with the receipt
            // built from the task for this device.
            if (task.Receipt.IsReturn)
                response = await _vchasnoProvider.ReturnAsync(receipt);
            else
                response = await _vchasnoProvider.SaleAsync(receipt);

            // A zero ResultAction with no Info is treated as a receipt still in progress. The code
            // waits 3 seconds, then fetches the result once by Tag. The repeated response replaces
            // the first whatever it holds, and there are no further retries.
            if (response.ResultAction == 0 && response.Info == null)
            {
                await Task.Delay(3000);

                response = await _vchasnoProvider.Repeat<ReceiptResponse>(response.Tag);
            }

            result = DriverResult.FromVchasno(response);

            // DocCode is passed to the constructor and also set as FiscalNumber. The register's Qr
            // becomes CheckUrl, and its Tag is kept.
            return new DriverPaymentResult(task, result, null, response?.Info?.DocCode, null)
            {
                Tag = response.Tag,
                FiscalNumber = response?.Info?.DocCode,
                CheckUrl = response.Info?.Qr
            };
        }

        /// <summary>
        /// Answers success without contacting the register.
        /// </summary>
        public Task<DriverResult> PrintNullReceipt()
        {
            return Task.FromResult(DriverResult.Successed());
        }

        public async Task<DriverResult> PrintXReport()
        {
            var result = await _vchasnoProvider.XReportAsync();

            await _vchasnoSyncService.SyncAsync();

            return DriverResult.FromVchasno(result);
        }

        public async Task<DriverResult> PrintZReport()
        {
            var result = await _vchasnoProvider.ZReportAsync();
            await _vchasnoSyncService.SyncAsync();

            return DriverResult.FromVchasno(result);
        }

        public async Task<DriverResult> ServiceReceipt(double sum)
        {
            await _vchasnoSyncService.SyncAsync();

            // The sign of sum picks the operation. For example, -150.5 becomes
            // ServiceOutAsync(150.5) and 200 becomes ServiceInAsync(200), while 0 sends nothing
            // and passes a null response to FromVchasno.
            var response = sum switch
            {
                0 => null,
                < 0 => await _vchasnoProvider.ServiceOutAsync((decimal)(sum * -1)),
                _ => await _vchasnoProvider.ServiceInAsync((decimal)sum),
            };

            return DriverResult.FromVchasno(response);
        }

        /// <summary>
        /// Opens a shift and syncs, returning true whatever the open call answered.
        /// </summary>
        public async Task<bool> Start()
        {
            await _vchasnoProvider.OpenShiftAsync();
            await _vchasnoSyncService.SyncAsync();

            return true;
        }

        public Task Stop() => Task.CompletedTask;

        /// <summary>
        /// Duplicate receipts, periodic reports, numbered reports and last-result lookups all throw
        /// NotSupportedException in this driver.
        /// </summary>
        public Task<DriverResult> PrintDuplicateReceipt()
        {
            throw new NotSupportedException();
        }

        public Task<DriverResult> PrintPeriodicReport(DateTime from, DateTime to, bool isFull)
        {
            throw new NotSupportedException();
        }

        public Task<DriverResult> PrintReport(int type)
        {
            throw new NotSupportedException();
        }

        public Task<DriverResult> GetLastDriverResult()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The connection check is delegated directly to the provider.
        /// </summary>
        public Task<bool> ValidateConnection()
        {
            return _vchasnoProvider.VerifyConnectionAsync();
        }
    }
}
