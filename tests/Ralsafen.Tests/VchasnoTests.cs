/*
 * Runs the Vchasno driver and its sync service against two local web apps, a register and a
 * booking server, both on ports the system picks. Before each test, InitializeAsync starts both
 * apps, stores the booking server's address as the settings, signs in a user and adds a Vchasno
 * device that points at the register's port with the register's token. Tests then go through the
 * order service or the sync service and check the stored receipts and the booking server's record.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Ralsafen.Payment.Core.Application.Context;
using Ralsafen.Payment.Core.Application.Driver;
using Ralsafen.Payment.Core.Application.HttpClients;
using Ralsafen.Payment.Core.Application.Modules.Settings;
using Ralsafen.Payment.Core.Application.Services.Order;
using Ralsafen.Payment.Core.Application.Services.Vchasno;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Ralsafen.Stubs.Hosts;

namespace Ralsafen.Tests;

public class VchasnoTests : IAsyncLifetime
{
    private readonly CoreServices _core = new();
    /// <summary>
    /// ":0" lets the system choose a port, so the real address is known only from Urls after
    /// StartAsync.
    /// </summary>
    private readonly WebApplication _register = VchasnoRegister.Create("http://127.0.0.1:0", "register-token");
    private readonly WebApplication _booking = BookingServer.Create("http://127.0.0.1:0");
    /// <summary>
    /// Set in InitializeAsync before any test runs.
    /// </summary>
    private Device _device = null!;

    public async Task InitializeAsync()
    {
        await _register.StartAsync();
        await _booking.StartAsync();
        // Urls holds the bound address only once StartAsync has finished, so both apps are started
        // first.
        await SetHostAsync(_booking.Urls.First());
        _core.Get<ApplicationContext>().SetUser(new User { Login = "cashier", AccessToken = "token" });
        // The device port comes from the register's URL, and its token matches the one the
        // register was created with.
        _device = await _core.AddDeviceAsync("Vchasno", PrinterType.Vchasno, new Uri(_register.Urls.First()).Port, token: "register-token");
    }

    private async Task SetHostAsync(string host)
    {
        await _core.Get<ISettingsCommandService>().SaveSettingsAsync(host, "uk");
        // The context is given the configuration as read back from storage after the save.
        _core.Get<ApplicationContext>().SetConfiguration(await _core.Get<ISettingQueryService>().GetAsync());
    }

    public async Task DisposeAsync()
    {
        // CoreServices is released before the apps it talks to are stopped.
        await _core.DisposeAsync();
        await _register.DisposeAsync();
        await _booking.DisposeAsync();
    }

    [Fact]
    public async Task SaleGetsItsFiscalNumberAndQrLinkThenReportsAndServiceReceipts()
    {
        using var driver = new VchasnoDriver(_device, _core.Provider);
        Assert.True(await driver.ValidateConnection());
        Assert.True(await driver.Start());
        var orders = _core.Get<IOrderService>();

        var sale = await orders.ExecuteAsync(driver, CoreServices.Task(1, new ReceiptPayment(60, 40, 0)), new OrderOptions());

        Assert.Equal(PaymentTaskStatus.Printed, sale.Task.Status);
        Assert.False(string.IsNullOrEmpty(sale.Task.FiscalNumber));
        // The QR link is the register's own address followed by "/check/".
        Assert.StartsWith(_register.Urls.First() + "/check/", sale.Task.QrCodeLink);
        await using (var db = await _core.Factory.CreateDbContextAsync())
        {
            var stored = await db.Receipts.SingleAsync();
            Assert.Equal((sale.Task.FiscalNumber, sale.Task.QrCodeLink), (stored.FiscalNumber, stored.CheckUrl));
            Assert.False(string.IsNullOrEmpty(stored.Tag));
        }

        Assert.True((await orders.ServiceReceipt(driver, 50)).Success);
        // 110 is the sale's first payment part of 60 plus the 50 put in by the service receipt.
        Assert.Equal(110m, (await driver.GetShiftStatus()).Cash);
        // Taking out 500 when 110 is in cash is refused, and the register's message is passed
        // through as ErrorText.
        var cashOut = await orders.ServiceReceipt(driver, -500);
        Assert.False(cashOut.Success);
        Assert.Equal("Невірна сума", cashOut.ErrorText);
        Assert.True((await orders.XReport(driver)).Success);
        Assert.True((await orders.ZReport(driver)).Success);
        // After one Z report closes the shift, a second one fails and OpenedAt is null.
        Assert.False((await orders.ZReport(driver)).Success);
        Assert.Null((await driver.GetShiftStatus()).OpenedAt);
    }

    [Fact]
    public async Task WrongTokenFailsTheConnectionCheck()
    {
        // Only the token differs from the register's, and that alone makes the check fail.
        _device.Token = "wrong";
        using var driver = new VchasnoDriver(_device, _core.Provider);
        Assert.False(await driver.ValidateConnection());
    }

    [Fact]
    public async Task SyncFillsAStoredReceiptOnlyOnceTheBookingServerAccepts()
    {
        using (var driver = new VchasnoDriver(_device, _core.Provider))
        {
            await driver.Start();
            await _core.Get<IOrderService>().ExecuteAsync(driver, CoreServices.Task(7, new ReceiptPayment(100, 0, 0)), new OrderOptions());
        }
        await using (var db = await _core.Factory.CreateDbContextAsync())
            await db.Receipts.ExecuteUpdateAsync(x => x.SetProperty(r => r.FiscalNumber, (string?)null).SetProperty(r => r.CheckUrl, (string?)null));

        using var factory = new VchasnoProviderFactory(_device);
        // The booking host now points at a free port with nothing listening, so sync cannot reach
        // it and must leave the receipt unfilled.
        await SetHostAsync($"http://127.0.0.1:{Ports.Free()}");
        await factory.CreateSyncService(_core.Factory, _core.Get<GambitHttpClient>()).SyncAsync();
        await using (var db = await _core.Factory.CreateDbContextAsync())
            Assert.Null((await db.Receipts.SingleAsync()).FiscalNumber);

        await SetHostAsync(_booking.Urls.First());
        // A second device on the same register and token must not fill a receipt that belongs to
        // the first device.
        var other = await _core.AddDeviceAsync("Other register", PrinterType.Vchasno, _device.Port, token: "register-token");
        using (var otherFactory = new VchasnoProviderFactory(other))
            await otherFactory.CreateSyncService(_core.Factory, _core.Get<GambitHttpClient>()).SyncAsync();
        await using (var db = await _core.Factory.CreateDbContextAsync())
            Assert.Null((await db.Receipts.SingleAsync()).FiscalNumber);
        // With the booking server back and the receipt's own device, sync now fills the receipt.
        await factory.CreateSyncService(_core.Factory, _core.Get<GambitHttpClient>()).SyncAsync();

        await using var read = await _core.Factory.CreateDbContextAsync();
        var receipt = await read.Receipts.SingleAsync();
        Assert.False(string.IsNullOrEmpty(receipt.FiscalNumber));
        Assert.Equal(receipt.FiscalNumber, receipt.VchasnoId);
        // The booking server keeps each update under the receipt's Tag, and bookingId 7 is the
        // value passed to Task above.
        var update = _booking.Services.GetRequiredService<BookingServer>().VchasnoReceipts[receipt.Tag];
        Assert.Equal(7, update.GetProperty("bookingId").GetInt32());
        Assert.Equal(receipt.FiscalNumber, update.GetProperty("docCode").GetString());
    }
}
