using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Ralsafen.Dalsanor;
using Ralsafen.Dalsanor.Models.Requests;
using Ralsafen.Stubs.Hosts;

namespace Ralsafen.Tests;

public class DalsanorTests : IAsyncLifetime
{
    /// <summary>
    /// Port 0 lets the system choose a free port; the real address is read from Urls only after
    /// StartAsync.
    /// </summary>
    private readonly WebApplication _service = DalsanorService.Create("http://127.0.0.1:0", "cashier", "secret");
    private DalsanorHttpClient _client = null!;

    public async Task InitializeAsync()
    {
        await _service.StartAsync();
        _client = new DalsanorHttpClient(new HttpClient { BaseAddress = new Uri(_service.Urls.First() + "/") });
    }

    public async Task DisposeAsync() => await _service.DisposeAsync();

    /// <summary>
    /// Sum is cash plus cashless and the single good carries that same total, so Receipt(100, 50)
    /// gives Sum 150 and an item of 150; the receipt stays consistent unless a test changes a field
    /// afterwards.
    /// </summary>
    private static DalsanorReceipt Receipt(decimal cash, decimal cashless) => new()
    {
        Cashier = "Cashier",
        Sum = cash + cashless,
        CashSum = cash,
        CashlessSum = cashless,
        Items = [new DalsanorReceiptGood { ItemName = "Consultation", ItemCode = "C1", ItemQuantity = 1, ItemPrice = cash + cashless, ItemSum = cash + cashless }],
    };

    private async Task<DalsanorAccessToken> LoginAsync()
    {
        var login = await _client.LoginAsync("cashier", "secret");
        Assert.True(login.IsSuccess);
        return new DalsanorAccessToken(login.Data!.AccessToken);
    }

    [Fact]
    public async Task SaleOnAnOpenedShiftAndAReturnReferringToIt()
    {
        var token = await LoginAsync();
        Assert.Equal(0, (await _client.OpenShiftAsync(token)).Data!.Code);
        Assert.True((await _client.ShiftStatusAsync(token)).Data!.ShiftStatus);

        var receipt = Receipt(100, 50);
        receipt.VatAmounts = [new DalsanorVATAmount(22.88m, 18)];
        // VatAmounts must survive a JSON round trip unchanged before the receipt is sent.
        Assert.Equal(receipt.VatAmounts, JsonSerializer.Deserialize<DalsanorReceipt>(JsonSerializer.Serialize(receipt))!.VatAmounts);
        var sale = await _client.SaleAsync(receipt, token, "op-1");
        Assert.Equal(0, sale.Data!.Code);
        Assert.Equal(1, sale.Data.DocumentNumber);
        // The short id is expected to be the first 12 characters of the long id.
        Assert.Equal(sale.Data.LongId[..12], sale.Data.ShortId);
        Assert.Equal(1, (await _client.AccountInfoAsync(token)).Data!.Data.LastDocNumber);

        var refund = Receipt(100, 0);
        refund.ParentDocument = sale.Data.LongId;
        refund.RefundShortDocumentId = sale.Data.ShortId;
        // The return names the sale by long id, short id and document number 1, and becomes
        // document 2.
        refund.RefundDocumentNumber = "1";
        var returned = await _client.ReturnAsync(refund, token);
        Assert.Equal((0, 2), (returned.Data!.Code, returned.Data.DocumentNumber));

        // The same return with an unknown parent document must come back with a non-zero code.
        refund.ParentDocument = "unknown";
        Assert.NotEqual(0, (await _client.ReturnAsync(refund, token)).Data!.Code);
    }

    [Fact]
    public async Task SaleIsRefusedOnAClosedShiftOrWhenTheSumsDoNotAddUp()
    {
        var token = await LoginAsync();
        // No shift is open yet: the HTTP call succeeds, but the body carries a non-zero code and a
        // message.
        var closed = await _client.SaleAsync(Receipt(10, 0), token);
        Assert.True(closed.IsSuccess);
        Assert.NotEqual(0, closed.Data!.Code);
        Assert.False(string.IsNullOrEmpty(closed.Data.Message));

        await _client.OpenShiftAsync(token);
        var wrongSum = Receipt(10, 0);
        // Sum 12 against a cash sum of 10 must be refused.
        wrongSum.Sum = 12;
        Assert.NotEqual(0, (await _client.SaleAsync(wrongSum, token)).Data!.Code);

        // The Z report closes the shift, after which a valid sale is refused again.
        Assert.Equal(0, (await _client.ZReportShiftAsync(token)).Data!.Code);
        Assert.NotEqual(0, (await _client.SaleAsync(Receipt(10, 0), token)).Data!.Code);
    }

    [Fact]
    public async Task WrongTokenOrPasswordGivesAFailedResultWithItsStatus()
    {
        // A bad token gives HTTP 401 with no data; a wrong password on login gives the same
        // status.
        var result = await _client.XReportShiftAsync(new DalsanorAccessToken("wrong"));
        Assert.False(result.IsSuccess);
        Assert.Equal(401, result.StatusCode);
        Assert.Null(result.Data);
        Assert.Equal(401, (await _client.LoginAsync("cashier", "wrong")).StatusCode);
    }
}
