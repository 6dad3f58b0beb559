/*
 * Tests the data layer on a fresh TestDatabase, one per test since xUnit makes a new instance for
 * each: the user store's create, find and update, mapping a stored Receipt to a PaymentTask, the
 * text and sum of ReceiptPayment, and that a receipt with goods, payment and tax reads back equal
 * through EF Core.
 */
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using Ralsafen.Payment.Data.DataAccess.UserStore;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;

namespace Ralsafen.Tests;

public class DataTests : IDisposable
{
    private readonly TestDatabase _db = new();

    public void Dispose() => _db.Dispose();

    /// <summary>
    /// A receipt of 100 cash plus 50 card with one good of 150 that carries the same split; only
    /// the status varies between callers.
    /// </summary>
    private static Receipt NewReceipt(ReceiptSyncStatus status) => new()
    {
        BookingId = 7,
        PatientId = 11,
        Status = status,
        Payment = new ReceiptPayment(100, 50, 0),
        ReceiptGoods = [new ReceiptGood { Name = "Consultation", Code = "C1", Cost = 150, Count = 1, Tax = new GoodTaxCode(1, 2), ReceiptPayment = new ReceiptPayment(100, 50, 0) }],
    };

    [Fact]
    public async Task UserStoreCreatesFindsByLoginAndUpdatesOnlyTheTokens()
    {
        var store = new DefaultUserStore(_db.Factory);
        await store.CreateAsync(new User { Login = "cashier", Name = "Ivanenko Petro Ivanovych", AccessToken = "a1", RefreshToken = "r1" });

        var user = await store.GetUserAsync("cashier");
        Assert.NotNull(user);
        Assert.Null(await store.GetUserAsync("other"));

        // Login and Name are changed too, but the assertions below expect only the tokens and the
        // expiration to be taken.
        await store.UpdateAsync(new User { Id = user!.Id, Login = "changed", Name = "changed", AccessToken = "a2", RefreshToken = "r2", AccessTokenExpiration = DateTimeOffset.UnixEpoch });
        var updated = Assert.Single(await store.GetAllAsync());
        Assert.Equal(("cashier", "Ivanenko Petro Ivanovych", "a2", "r2"), (updated.Login, updated.Name, updated.AccessToken, updated.RefreshToken));
        Assert.Equal(DateTimeOffset.UnixEpoch, updated.AccessTokenExpiration);
        // A name with a double space is expected back unchanged from GetShortName.
        Assert.Equal("Ivanenko  Petro", new User { Name = "Ivanenko  Petro" }.GetShortName());
    }

    [Fact]
    public void PaymentTaskCreateMapsTheStatusAndCopiesGoodsAndPayment()
    {
        var device = new Device { PrinterSerialNumber = "SN1" };

        // Fiscalled and NotFiscalled together map to Success, and the receipt's DeviceId is
        // expected to take the device's PrinterSerialNumber.
        var printed = PaymentTask.Create(NewReceipt(ReceiptSyncStatus.Fiscalled | ReceiptSyncStatus.NotFiscalled), device);
        Assert.Equal(PaymentTaskStatus.Success, printed.Status);
        Assert.Equal((7, 11, "SN1"), (printed.Receipt.BookingId, printed.Receipt.PatientId, printed.Receipt.DeviceId));
        Assert.Equal(new ReceiptPayment(100, 50, 0), printed.Receipt.ReceiptPayment);
        var good = Assert.Single(printed.Receipt.Goods);
        Assert.Equal(("Consultation", 150m, new GoodTaxCode(1, 2)), (good.Name, good.Cost, good.Tax));

        // NotFiscalled alone maps to Error, while Send has no task status and throws.
        Assert.Equal(PaymentTaskStatus.Error, PaymentTask.Create(NewReceipt(ReceiptSyncStatus.NotFiscalled), device).Status);
        Assert.Throws<InvalidOperationException>(() => PaymentTask.Create(NewReceipt(ReceiptSyncStatus.Send), device));

        var withoutPatient = NewReceipt(ReceiptSyncStatus.Fiscalled);
        withoutPatient.PatientId = null;
        // A receipt without a patient gives null instead of a task.
        Assert.Null(PaymentTask.Create(withoutPatient, device));
    }

    [Fact]
    public void ReceiptPaymentTextJoinsThePartsAndSumCountsAll()
    {
        // Invariant culture fixes the decimal point as '.' for the expected strings below.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var payment = new ReceiptPayment(100, 50, 0) { Online = 5 };

        // Parts are joined with '+' and followed by '=' and the total; a zero part is left out,
        // e.g. 100 cash, 50 card, 0 third part and 5 online give four-part text with total 155.00.
        Assert.Equal("100.00 грн+картка 50.00 грн+онлайн 5.00 грн=155.00", payment.ToString());
        Assert.Equal("безготівка 7.00 грн+рахунок 3.00 грн=10.00", new ReceiptPayment(0, 0, 7) { Account = 3 }.ToString());
        // A negative part is left out of the text and a single part is shown without a total.
        Assert.Equal("100.00 грн", new ReceiptPayment(100, 0, -3).ToString());
        // Sum counts every part, negatives included: 100 + 50 - 3 + 5 = 152.
        Assert.Equal(152m, new ReceiptPayment(100, 50, -3) { Account = 5 }.Sum);
    }

    [Fact]
    public async Task ReceiptWithGoodsPaymentAndTaxIsReadBackEqual()
    {
        // Written in one context and read in a second, so the values come from the database and
        // not from objects the first context tracks.
        await using (var context = await _db.Factory.CreateDbContextAsync())
        {
            context.Devices.Add(new Device { Name = "Printer", UniqId = Guid.NewGuid() });
            await context.SaveChangesAsync();
            var receipt = NewReceipt(ReceiptSyncStatus.Fiscalled);
            // The receipt needs an existing device, so the device is saved first and its generated
            // id used.
            receipt.DeviceId = context.Devices.Single().Id;
            receipt.Payment = new ReceiptPayment(100, 50, 0) { Account = 3 };
            context.Receipts.Add(receipt);
            await context.SaveChangesAsync();
        }

        await using var read = await _db.Factory.CreateDbContextAsync();
        var stored = await read.Receipts.Include(x => x.ReceiptGoods).Include(x => x.Device).SingleAsync();
        Assert.Equal(new ReceiptPayment(100, 50, 0) { Account = 3 }, stored.Payment);
        Assert.Equal("Printer", stored.Device.Name);
        var good = Assert.Single(stored.ReceiptGoods);
        Assert.Equal(new GoodTaxCode(1, 2), good.Tax);
        Assert.Equal(new ReceiptPayment(100, 50, 0), good.ReceiptPayment);
        // The database is expected to hold exactly one Configuration, with Id 1, which this test
        // never added.
        Assert.Equal(1, (await read.Configurations.SingleAsync()).Id);
    }
}
