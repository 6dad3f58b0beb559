/*
 * Checks the query and command services against a real database. Each test gets a fresh
 * CoreServices, seeds devices through its AddDeviceAsync helper and receipts, transactions or
 * users straight through the context factory, then reads the results back through the services
 * under test. DisposeAsync releases the CoreServices after every test.
 */
using Microsoft.EntityFrameworkCore;
using Ralsafen.Payment.Core.Application.Context;
using Ralsafen.Payment.Core.Application.Modules.PosTerminalHost;
using Ralsafen.Payment.Core.Application.Modules.Reports;
using Ralsafen.Payment.Core.Application.Modules.Settings;
using Ralsafen.Payment.Core.Application.Queries.Devices;
using Ralsafen.Payment.Core.Application.Services.Receipts;
using Ralsafen.Payment.Data.Entities;

namespace Ralsafen.Tests;

public class QueryTests : IAsyncLifetime
{
    /// <summary>
    /// Built once per test instance and released in DisposeAsync, so tests never share data.
    /// </summary>
    private readonly CoreServices _core = new();

    /// <summary>
    /// The CoreServices field initializer already does all the setup.
    /// </summary>
    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await _core.DisposeAsync();

    /// <summary>
    /// Gives the receipts CheckIds 1 to count in one SaveChanges, using the device name as the
    /// serial number.
    /// </summary>
    private async Task AddReceiptsAsync(Device device, int count)
    {
        await using var db = await _core.Factory.CreateDbContextAsync();
        for (var i = 0; i < count; i++)
            db.Receipts.Add(new Receipt { DeviceId = device.Id, CheckId = i + 1, ReceiptType = ReceiptType.Receipt, DeviceSerialNumber = device.Name });
        await db.SaveChangesAsync();
    }

    [Fact]
    public async Task ReportsAndReceiptsArePagedNewestFirstAndFilteredByDevice()
    {
        var first = await _core.AddDeviceAsync("First", PrinterType.Datecs);
        var second = await _core.AddDeviceAsync("Second", PrinterType.Maria);
        await AddReceiptsAsync(first, 7);
        await AddReceiptsAsync(second, 2);
        var reports = _core.Get<IReportQueryService>();

        // Without a device filter all 9 receipts are returned (7 plus 2).
        Assert.Equal(9, (await reports.GetAllAsync()).Count);
        // Pages are 1-based and newest first: with 7 receipts and 5 per page, page 1 is 7 to 3.
        Assert.Equal([7, 6, 5, 4, 3], (await reports.GetAllAsync(first.Id, 1, 5)).Select(x => x.CheckId));
        // Page 2 then holds the remaining 2 and 1.
        Assert.Equal([2, 1], (await reports.GetAllAsync(first.Id, 2, 5)).Select(x => x.CheckId));
        Assert.All(await reports.GetAllAsync(second.Id), x => Assert.Equal(second.Id, x.DeviceId));

        using var driver = _core.DefaultDriver(first);
        var receipts = _core.Get<IReceiptsService>();
        // Called without a page, GetAll returns the first page of five; page 2 holds the rest.
        Assert.Equal([7, 6, 5, 4, 3], (await receipts.GetAll(driver)).Select(x => x.CheckId));
        Assert.Equal([2, 1], (await receipts.GetAll(driver, 2)).Select(x => x.CheckId));
    }

    [Fact]
    public async Task FiscalDevicesAndTerminalsAreListedApartWithoutDeleted()
    {
        var printer = await _core.AddDeviceAsync("Printer", PrinterType.Datecs);
        var vchasno = await _core.AddDeviceAsync("Vchasno", PrinterType.Vchasno);
        var terminal = await _core.AddDeviceAsync("Terminal", PrinterType.PrivatBankJson);
        var deleted = await _core.AddDeviceAsync("Deleted", PrinterType.Maria);
        // Deleting here only sets Del and saves the device, so its row stays in the table.
        deleted.Del = true;
        await _core.Get<IDevicesCommandService>().SaveAsync(deleted);
        var devices = _core.Get<IDevicesQueryService>();

        // The fiscal list holds Datecs and Vchasno devices but neither the PrivatBankJson terminal
        // nor the soft-deleted Maria.
        Assert.Equal(["Printer", "Vchasno"], (await devices.GetRroAsync()).Select(x => x.Name));
        Assert.Equal(["Terminal"], (await devices.GetPosTerminalsAsync()).Select(x => x.Name));
        // GetByIdAsync is called with UniqId here and with Id below, and both find the device.
        Assert.Equal("Terminal", (await devices.GetByIdAsync(terminal.UniqId))!.Name);
        Assert.Equal(vchasno.Id, (await devices.GetByIdAsync(vchasno.Id))!.Id);
        // A soft-deleted device is not found by id.
        Assert.Null(await devices.GetByIdAsync(deleted.Id));
        // The soft-deleted device is also left out of the full list, which has 3 entries.
        Assert.Equal(3, (await devices.GetAllAsync()).Count);
        Assert.NotNull(printer);
    }

    [Fact]
    public async Task DeletingADeviceTakesItsReceiptsAndUnlinksItsTerminalAndTransactions()
    {
        var terminal = await _core.AddDeviceAsync("Terminal", PrinterType.PosTransactionSystem);
        // The printer is linked to the terminal through posTerminalId.
        var printer = await _core.AddDeviceAsync("Printer", PrinterType.Datecs, posTerminalId: terminal.Id);
        await AddReceiptsAsync(printer, 1);
        await using (var db = await _core.Factory.CreateDbContextAsync())
        {
            // The transaction points at the single receipt the printer owns.
            db.PosTransactions.Add(new PosTransaction { ReceiptId = (await db.Receipts.SingleAsync()).Id, Rrn = "1" });
            await db.SaveChangesAsync();
        }
        var commands = _core.Get<IDevicesCommandService>();

        await commands.RemoveAsync(terminal.Id);
        // Removing the terminal leaves the printer in place but clears its link.
        Assert.Null((await _core.Get<IDevicesQueryService>().GetByIdAsync(printer.Id))!.PosTerminalId);
        // RemoveAsync deletes rows, unlike setting Del: the printer and its receipt disappear.
        await commands.RemoveAsync(printer.Id);

        await using var read = await _core.Factory.CreateDbContextAsync();
        Assert.Empty(read.Devices);
        Assert.Empty(read.Receipts);
        // The transaction outlives its receipt, with ReceiptId cleared.
        Assert.Null((await read.PosTransactions.SingleAsync()).ReceiptId);
    }

    [Fact]
    public async Task TerminalsSharingOneConnectionAreOneEntryOfTheHost()
    {
        // The third argument sets the port. Devices with the same type and port make one host
        // entry, kept under the first one added.
        var first = await _core.AddDeviceAsync("First", PrinterType.PosTransactionSystem, 2500);
        await _core.AddDeviceAsync("Same connection", PrinterType.PosTransactionSystem, 2500);
        var otherPort = await _core.AddDeviceAsync("Other port", PrinterType.PosTransactionSystem, 2501);
        var otherType = await _core.AddDeviceAsync("Other type", PrinterType.PrivatBankJson, 2500);
        await _core.AddDeviceAsync("Printer", PrinterType.Datecs, 2500);

        var host = await _core.Get<IPosTerminalHostService>().GetHostAsync();

        // Entries follow the order the devices were added, and the Datecs printer is not a
        // terminal, so it gets no entry.
        Assert.Equal([first.UniqId, otherPort.UniqId, otherType.UniqId], host.PosTerminals.Select(x => x.Id));
    }

    [Fact]
    public async Task SettingsAreSavedAndReadBack()
    {
        await _core.Get<ISettingsCommandService>().SaveSettingsAsync("http://booking.example:5000/", "en");

        var configuration = await _core.Get<ISettingQueryService>().GetAsync();

        Assert.Equal((new Uri("http://booking.example:5000/"), "en"), (configuration!.Host, configuration.Language));
        // For the host booking.example, ClientName comes out as "booking".
        Assert.Equal("booking", configuration.ClientName);
    }

    [Fact]
    public async Task LoadTakesTheLastUserSignedInWithinFiftyNineMinutes()
    {
        await using (var db = await _core.Factory.CreateDbContextAsync())
        {
            // The users lie at -50, -20, -1 and -70 minutes. "no refresh token" is the newest but
            // is expected to be skipped, and "expired" falls outside the window.
            var now = DateTimeOffset.Now;
            db.Users.AddRange(
                new User { Login = "earlier", ExternalUserId = 1, AccessToken = "a", RefreshToken = "r", LastLogin = now.AddMinutes(-50) },
                new User { Login = "latest", ExternalUserId = 2, AccessToken = "a", RefreshToken = "r", LastLogin = now.AddMinutes(-20) },
                new User { Login = "no refresh token", ExternalUserId = 3, AccessToken = "a", LastLogin = now.AddMinutes(-1) },
                new User { Login = "expired", ExternalUserId = 4, AccessToken = "a", RefreshToken = "r", LastLogin = now.AddMinutes(-70) });
            await db.SaveChangesAsync();
        }
        await _core.AddDeviceAsync("Printer", PrinterType.Datecs);
        var context = _core.Get<ApplicationContext>();

        await context.LoadAsync();

        Assert.Equal("latest", context.User!.Login);
        Assert.True(context.HasDevices);
        // No settings were saved in this test, so the context loads users and devices but stays
        // unconfigured.
        Assert.False(context.IsConfigured);
    }
}
