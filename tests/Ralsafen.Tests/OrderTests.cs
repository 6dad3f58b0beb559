using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Ralsafen.Payment.Core.Application;
using Ralsafen.Payment.Core.Application.Driver;
using Ralsafen.Payment.Core.Application.Modules.NotificationHub;
using Ralsafen.Payment.Core.Application.Services.Order;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Ralsafen.Stubs.Artsoft;
using Ralsafen.Stubs.Hosts;

namespace Ralsafen.Tests;

public class OrderTests : IAsyncLifetime
{
    private readonly CoreServices _core = new();
    /// <summary>
    /// Resolved from the same provider on each use.
    /// </summary>
    private IOrderService Orders => _core.Get<IOrderService>();

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await _core.DisposeAsync();

    [Fact]
    public async Task TaskIsPrintedOnceThenComesBackPaid()
    {
        var device = await _core.AddDeviceAsync("Printer", PrinterType.Datecs);
        using var driver = _core.DefaultDriver(device);
        // Start must succeed before any order is executed on the driver.
        Assert.True(await driver.Start());
        // This same task, operation id included, is executed twice below.
        var task = CoreServices.Task(1, new ReceiptPayment(150, 0, 0), operationId: Guid.NewGuid());

        // The first run prints: status Printed and check 1, a stored receipt with the Print flag
        // and one good, and a single NewReceipt notification.
        var printed = await Orders.ExecuteAsync(driver, task, new OrderOptions { Cashier = "Cashier" });
        Assert.Equal((PaymentTaskStatus.Printed, 1), (printed.Task.Status, printed.Task.CheckId));
        await using (var db = await _core.Factory.CreateDbContextAsync())
        {
            var stored = await db.Receipts.Include(x => x.ReceiptGoods).SingleAsync();
            Assert.True(stored.Status.HasFlag(ReceiptSyncStatus.Print));
            Assert.Equal((1, ReceiptType.Receipt), (stored.CheckId, stored.ReceiptType));
            Assert.Single(stored.ReceiptGoods);
        }
        Assert.Equal(EventTrigger.NewReceipt, _core.Notifications.Events.Single().Event.Trigger);

        // The repeat comes back Paid with the same check and no driver result; the printer's last
        // receipt stays 1 and the shift cash stays 100 for 150 handed over on a cost of 100, so
        // nothing was printed again.
        var again = await Orders.ExecuteAsync(driver, task, new OrderOptions());
        Assert.Equal((PaymentTaskStatus.Paid, 1), (again.Task.Status, again.Task.CheckId));
        Assert.Null(again.DriverResult);
        Assert.Equal(1, driver.LastReceiptNum);
        Assert.Equal(100m, (await driver.GetShiftStatus()).Cash);
    }

    [Fact]
    public async Task RefusedPrintIsStoredAsErrorWithItsText()
    {
        var device = await _core.AddDeviceAsync("Printer", PrinterType.Datecs);
        using var driver = _core.DefaultDriver(device);
        await driver.Start();

        // Cash of 10 against a cost of 100 is refused.
        var refused = await Orders.ExecuteAsync(driver, CoreServices.Task(2, new ReceiptPayment(10, 0, 0)), new OrderOptions());

        // The refusal is kept as Error with the printer's text, the stored receipt is Error, no
        // receipt number is used and the one notification is an error.
        Assert.Equal(PaymentTaskStatus.Error, refused.Task.Status);
        Assert.Equal("The receipt is not paid in full", refused.Task.Error);
        await using var db = await _core.Factory.CreateDbContextAsync();
        Assert.Equal(ReceiptSyncStatus.Error, (await db.Receipts.SingleAsync()).Status);
        Assert.Equal(0, driver.LastReceiptNum);
        Assert.Equal(EventSeverity.Error, _core.Notifications.Events.Single().Event.Severity);
    }

    [Fact]
    public async Task CardIsChargedOnTheTerminalOnceForAnOperation()
    {
        var port = Ports.Free();
        using var stop = new CancellationTokenSource();
        var standIn = new TransactionSystemTerminal("127.0.0.1", port).RunAsync(stop.Token);
        var terminal = await _core.AddDeviceAsync("Terminal", PrinterType.PosTransactionSystem, port);
        // The printer is linked to the terminal by its database id, and UsePosTerminal below sends
        // the card part through it.
        var device = await _core.AddDeviceAsync("Printer", PrinterType.Datecs, posTerminalId: terminal.Id);
        using var driver = _core.DefaultDriver(device);
        Assert.True(await driver.Start());
        var task = CoreServices.Task(3, new ReceiptPayment(0, 100, 0), operationId: Guid.NewGuid());

        var paid = await Orders.ExecuteAsync(driver, task, new OrderOptions { UsePosTerminal = true });

        Assert.Equal(PaymentTaskStatus.Printed, paid.Task.Status);
        var payment = paid.Task.ResultPaymentInformation!;
        // The payment information names the terminal by its UniqId, not its database id.
        Assert.Equal((100m, PaymentOperationKind.Sale, terminal.UniqId), (payment.Card, payment.Kind, payment.DeviceId));
        Assert.False(string.IsNullOrEmpty(payment.Rrn));
        Assert.Equal(100, (await driver.GetShiftStatus()).Card);

        // A second transaction command for the same task succeeds with the same row, leaving one
        // approved PosTransaction with the first RRN.
        var repeated = await _core.Get<IPosTerminalCommands>().ExecuteAsync(new PosTransactionCommand(device, 100, paid.Task, terminal.Id));
        Assert.True(repeated.IsSuccess);
        await using var db = await _core.Factory.CreateDbContextAsync();
        var row = await db.PosTransactions.SingleAsync();
        Assert.Equal((PosTransactionState.Approved, payment.Rrn, row.Id), (row.State, row.Rrn, repeated.PosTransaction.Id));

        stop.Cancel();
        await standIn;
    }

    /// <summary>
    /// The stand-in printer, except that it takes the total of one payment type and yet answers a
    /// failure, and fails every void.
    /// </summary>
    public class PrinterFailingATotal : DispatchProxy
    {
        /// <summary>
        /// Receives every forwarded call; set after DispatchProxy.Create, which makes the proxy
        /// through a parameterless constructor.
        /// </summary>
        public IArtsoftProvider Printer = null!;
        /// <summary>
        /// Payment type whose printRecTotal result is replaced by false after the call has reached
        /// the printer.
        /// </summary>
        public int FailingType;

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            // Voids never reach the printer and always report failure.
            if (method!.Name == nameof(IArtsoftProvider.printRecVoid))
                return false;
            var result = method.Invoke(Printer, args);
            return method.Name == nameof(IArtsoftProvider.printRecTotal) && (int)args![1]! == FailingType ? false : result;
        }
    }

    private sealed class PrinterFactory(IArtsoftProvider printer) : IArtsoftProviderFactory
    {
        /// <summary>
        /// Hands out the one proxy whatever device is asked for, so the driver prints through it.
        /// </summary>
        public IArtsoftProvider Create(Device device) => printer;
    }

    [Theory]
    [InlineData(2)]
    [InlineData(0)]
    public async Task AFailedTotalAfterACardSaleFailsTheReceiptAndCancelsTheCardEvenWhenTheVoidFails(int failingType)
    {
        var port = Ports.Free();
        using var stop = new CancellationTokenSource();
        var standIn = new TransactionSystemTerminal("127.0.0.1", port).RunAsync(stop.Token);
        var terminal = await _core.AddDeviceAsync("Terminal", PrinterType.PosTransactionSystem, port);
        var device = await _core.AddDeviceAsync("Printer", PrinterType.Datecs, posTerminalId: terminal.Id);
        var printer = DispatchProxy.Create<IArtsoftProvider, PrinterFailingATotal>();
        ((PrinterFailingATotal)(object)printer).Printer = new ArtsoftFiscalPrinter(device);
        ((PrinterFailingATotal)(object)printer).FailingType = failingType;
        using var driver = new DefaultDriver(device, new PrinterFactory(printer), _core.Get<IPosTerminalCommands>(), _core.Get<ILoggerFactory>());
        Assert.True(await driver.Start());
        // Both cases pay 60 by card, plus 40 in the third part when type 2 fails and 40 cash when
        // type 0 fails.
        var payment = failingType == 2 ? new ReceiptPayment(0, 60, 40) : new ReceiptPayment(40, 60, 0);

        // The card is charged before the total fails; the task must end as Error with no receipt
        // number used and no PosTransaction row kept, although every void fails.
        var result = await Orders.ExecuteAsync(driver, CoreServices.Task(4, payment), new OrderOptions { UsePosTerminal = true });

        Assert.Equal(PaymentTaskStatus.Error, result.Task.Status);
        Assert.Equal(0, driver.LastReceiptNum);
        await using var db = await _core.Factory.CreateDbContextAsync();
        Assert.Empty(await db.PosTransactions.ToListAsync());
        stop.Cancel();
        await standIn;
    }

    [Fact]
    public async Task ReportsAndServiceReceiptsAreStoredAndNotified()
    {
        var device = await _core.AddDeviceAsync("Printer", PrinterType.Datecs);
        using var driver = _core.DefaultDriver(device);
        await driver.Start();

        // Opening the shift stores the cashier on the device; the Z report below clears it.
        Assert.True((await Orders.OpenShift(driver, "Petrenko P. P.")).Success);
        Assert.True((await Orders.ServiceReceipt(driver, 200)).Success);
        // -500 fails where 200 succeeded, and both attempts are notified, the failure as Error.
        Assert.False((await Orders.ServiceReceipt(driver, -500)).Success);
        Assert.True((await Orders.XReport(driver)).Success);
        Assert.True((await Orders.PrintNullReceiptAsync(driver)).Success);
        Assert.True((await Orders.PrintDuplicateReceipt(driver)).Success);
        // A start after the end fails with the period error checked at the end; the same period
        // the right way round prints.
        Assert.False((await Orders.PrintPeriodicReport(driver, new DateTime(2024, 3, 2), new DateTime(2024, 3, 1), true)).Success);
        Assert.True((await Orders.PrintPeriodicReport(driver, new DateTime(2024, 3, 1), new DateTime(2024, 3, 2), false)).Success);
        // Report number -1 fails.
        Assert.False((await Orders.PrintReport(driver, -1)).Success);
        await using (var db = await _core.Factory.CreateDbContextAsync())
            Assert.Equal("Petrenko P. P.", (await db.Devices.SingleAsync()).CurrentCashier);

        Assert.True((await Orders.ZReport(driver)).Success);

        await using var read = await _core.Factory.CreateDbContextAsync();
        Assert.Null((await read.Devices.SingleAsync()).CurrentCashier);
        // Only the service receipt and the X and Z reports leave rows, in that order and all
        // Processing; the null receipt, duplicate and periodic and numbered reports leave none.
        var stored = await read.Receipts.OrderBy(x => x.Id).ToListAsync();
        Assert.Equal([ReceiptType.ServiceReceipt, ReceiptType.XReport, ReceiptType.ZReport], stored.Select(x => x.ReceiptType));
        Assert.All(stored, x => Assert.Equal(ReceiptSyncStatus.Processing, x.Status));
        Assert.Equal(200, stored[0].ServiceReceiptSum);
        // The shift cash reads 0 after the Z report although the service receipt put in 200.
        Assert.Equal(0, (await driver.GetShiftStatus()).Cash);

        var events = _core.Notifications.Events.Select(x => (x.Event.Trigger, x.Event.Severity)).ToList();
        Assert.Equal(
        [
            (EventTrigger.ServiceReceipt, EventSeverity.Success), (EventTrigger.ServiceReceipt, EventSeverity.Error),
            (EventTrigger.XReport, EventSeverity.Success), (EventTrigger.NullReceipt, EventSeverity.Success),
            (EventTrigger.DuplicateReceipt, EventSeverity.Success), (EventTrigger.PeriodicReport, EventSeverity.Error),
            (EventTrigger.PeriodicReport, EventSeverity.Success), (EventTrigger.Report, EventSeverity.Error),
            (EventTrigger.ZReport, EventSeverity.Success),
        ], events);
        // Index 5 is the failed periodic report in the list above.
        Assert.Equal("Wrong report period", _core.Notifications.Events[5].Event.DriverResult.ErrorText);
    }
}
