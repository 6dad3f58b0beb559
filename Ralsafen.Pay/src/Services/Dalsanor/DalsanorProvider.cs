/*
 * Drives a fiscal cash register that is reached over HTTP at the device's configured address.
 * ValidateConnection logs in and keeps the access token, and every method that talks to the device
 * returns a failure or an empty result until that token exists. Start chains login with OpenShift.
 * Each device call builds a fresh client through Client, and From turns every device response into
 * a DriverResult. Some interface methods report success without contacting the device.
 */
using Ralsafen.Dalsanor;
using Ralsafen.Dalsanor.Models.Requests;
using Ralsafen.Dalsanor.Models.Responses;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Ralsafen.Payment.Services;
using Microsoft.Extensions.Logging;

namespace Ralsafen.Pay.Services.Dalsanor;

/// <summary>
/// Dalsanor provider for any interaction with this type of device.
/// </summary>
internal sealed class DalsanorProvider(
    IHttpClientFactory httpClientFactory,
    Device device,
    ILoggerFactory loggerFactory) : IDriver
{
    private readonly ILogger<DalsanorProvider> _logger = loggerFactory.CreateLogger<DalsanorProvider>();

    /// <summary>
    /// Stays null until a login succeeds in ValidateConnection. It is kept even if the account
    /// lookup after login fails.
    /// </summary>
    private DalsanorAccessToken? _token;

    public string? SerialNumber { get; private set; }
    public Device CurrentDevice { get; } = device;

    public double SmenNum { get; private set; }
    public double LastReceiptNum { get; private set; }
    public double Card { get; }

    /// <summary>
    /// Builds a new client on every call from the unnamed factory configuration, with its base
    /// address taken from the device's Uri. A Uri string that is not a valid absolute address makes
    /// the constructor throw here.
    /// </summary>
    private DalsanorHttpClient Client()
    {
        var http = httpClientFactory.CreateClient("");
        http.BaseAddress = new Uri(CurrentDevice.Uri);

        return new DalsanorHttpClient(http);
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }

    public Task<DriverResult> GetLastDriverResult()
    {
        return Task.FromResult(DriverResult.Successed());
    }

    /// <summary>
    /// Without a token this returns a default ShiftStatus. Neither response goes through From, so a
    /// failed call still yields a status made from whatever data came back.
    /// </summary>
    public async Task<ShiftStatus> GetShiftStatus()
    {
        if (_token is null)
        {
            return new ShiftStatus();
        }

        var client = Client();
        var account = await client.AccountInfoAsync(_token);
        var shift = await client.ShiftStatusAsync(_token);

        // If the time is missing or cannot be parsed, openedAt stays at DateTime.MinValue.
        _ = DateTime.TryParse(shift.Data?.ShiftOpenTime, out var openedAt);
        return new ShiftStatus()
        {
            Card = 0,
            LastReceiptNumber = account.Data?.Data?.LastDocNumber ?? 0,
            OpenedAt = openedAt,
        };
    }

    /// <summary>
    /// Checks the shift state first, so an already open shift returns success without a second open
    /// request. A missing ShiftStatus value is treated as a closed shift.
    /// </summary>
    public async Task<DriverResult> OpenShift()
    {
        if (_token is null)
        {
            return DriverResult.Failed(0, Pay.Properties.Strings.Error, 0, "error");
        }

        var client = Client();
        var response = await client.ShiftStatusAsync(_token);

        var result = From(response);
        if (!result.Success)
        {
            return result;
        }

        if (response.Data?.ShiftStatus ?? false)
        {
            return DriverResult.Successed();
        }


        return From(await client.OpenShiftAsync(_token));
    }

    public async Task<DriverPaymentResult> Print(PaymentTask task, Payment.Services.PrintingOptions options, CancellationToken cancellationToken = default)
    {
        if (_token is null)
        {
            return new DriverPaymentResult(task, DriverResult.Failed(0, Pay.Properties.Strings.Error, 0, "error"));
        }

        var client = Client();

        // Every non-cash payment kind is counted as cashless. For example, cash 10, card 5 and
        // online 3 give CashlessSum 8, Sum 18 and IncomingSum 10.
        var cash = task.Receipt.ReceiptPayment.Cash;
        var cashless = task.Receipt.ReceiptPayment.Cashless + task.Receipt.ReceiptPayment.Account + task.Receipt.ReceiptPayment.Card + task.Receipt.ReceiptPayment.Online;
        var receipt = new DalsanorReceipt()
        {
            Cashier = options.Cashier,
            Currency = "AZN",
            CashlessSum = cashless,
            CashSum = cash,
            Sum = cash + cashless,
            IncomingSum = cash,
            VatAmounts = [new DalsanorVATAmount(cash + cashless, 18)],
            Items = [.. task.Receipt.Goods.Select(x =>
            {
                // Price is derived from the line total. A line sum of 9 with count 3 sends
                // ItemPrice 3, and a per-unit discount of 1 becomes Discount 3.
                return new DalsanorReceiptGood()
                {
                    ItemCode = x.Code ?? "",
                    ItemName = x.Name ?? "",
                    ItemCodeType = ItemCodeType.Traditional,
                    ItemQuantityType = ItemQuantityType.Piece,
                    Discount = x.Discount * x.Count,
                    ItemQuantity = (double)x.Count,
                    ItemSum = x.ReceiptPayment.Sum,
                    ItemPrice = x.ReceiptPayment.Sum / x.Count,
                    ItemVatPercent = 18,
                };
            })]
        };

        DalsanorOperationResult<Ralsafen.Dalsanor.Models.Responses.TransactionResponse> result;
        // A return needs the fiscal number of the original receipt, and it is refused with a
        // warning when that number is empty.
        if (task.Receipt.IsReturn)
        {
            if (string.IsNullOrEmpty(task.Receipt.ReceiptFiscalNumber))
            {
                _logger.LogWarning("Receipt is not valid for return operations, number is: {0}", task.Receipt.ReceiptFiscalNumber);
                return new DriverPaymentResult(task, DriverResult.Failed(0, Pay.Properties.Strings.Error, 0, "error"));
            }

            // Reads the first 12 characters, so a fiscal number shorter than 12 characters throws
            // from the range slice.
            var shortId = GetShortId(task.Receipt.ReceiptFiscalNumber);
            receipt.RefundShortDocumentId = shortId;
            receipt.RefundDocumentNumber = task.Receipt.PreviousCheckId?.ToString();
            receipt.ParentDocument = task.Receipt.ReceiptFiscalNumber;

            result = await client.ReturnAsync(receipt, _token);
        }
        else
        {
            result = await client.SaleAsync(receipt, _token);
        }

        var deviceResult = From(result);
        if (!deviceResult.Success)
        {
            return new DriverPaymentResult(task, deviceResult);
        }

        // Only successful operations wait here. Failures have already returned without a delay.
        await Task.Delay(7_000);
        // Data is non-null at this point because From reports success only when Data.Code equals
        // 0, and a null Data fails that check.
        return new DriverPaymentResult(task, deviceResult, result.Data!.DocumentNumber, DalsanorReceiptNumber: result.Data.LongId);
    }

    /// <summary>
    /// There are two failure cases: the operation itself was not successful, or the server returned
    /// a non-zero code. A null Data also fails, because a null code is not equal to 0.
    /// </summary>
    private static DriverResult From<T>(DalsanorOperationResult<T> result) where T : BaseDalsanorResponse
    {
        if (!result.IsSuccess)
        {
            return DriverResult.Failed(result.StatusCode, result.Data?.Message ?? Pay.Properties.Strings.Error, result.Data?.Code ?? 0, "");
        }

        /*
         * Non-zero code from server
         */
        if (result.Data?.Code != 0)
        {
            return DriverResult.Failed(result.StatusCode, result.Data?.Message ?? Pay.Properties.Strings.Error, result.Data?.Code ?? 0, "");
        }

        return DriverResult.Successed();
    }

    private string GetShortId(string receiptFiscalNumber)
    {
        var span = receiptFiscalNumber.AsSpan();
        var subSpan = span[..12];
        return subSpan.ToString();
    }

    /// <summary>
    /// These operations and ServiceReceipt report success without any device call.
    /// </summary>
    public Task<DriverResult> PrintDuplicateReceipt() => Task.FromResult(DriverResult.Successed());
    public Task<DriverResult> PrintNullReceipt() => Task.FromResult(DriverResult.Successed());
    public Task<DriverResult> PrintPeriodicReport(DateTime from, DateTime to, bool isFull) => Task.FromResult(DriverResult.Successed());
    public Task<DriverResult> PrintReport(int type) => Task.FromResult(DriverResult.Successed());

    public async Task<DriverResult> PrintXReport()
    {
        if (_token is null)
        {
            return DriverResult.Failed(0, Pay.Properties.Strings.Error, 0, "error");
        }

        // The 5 second wait runs whether or not the report request succeeded. The result is mapped
        // only afterwards.
        var result = await Client().XReportShiftAsync(_token);
        await Task.Delay(5000);
        return From(result);
    }
    public async Task<DriverResult> PrintZReport()
    {
        if (_token is null)
        {
            return DriverResult.Failed(0, Pay.Properties.Strings.Error, 0, "error");
        }

        var result = await Client().ZReportShiftAsync(_token);
        await Task.Delay(5000);
        return From(result);
    }
    public Task<DriverResult> ServiceReceipt(double sum) => Task.FromResult(DriverResult.Successed());

    /// <summary>
    /// Returns true only when login succeeds, the account lookup passes From, and the stored token
    /// is non-empty. A successful lookup also refreshes LastReceiptNum and SerialNumber. Login and
    /// Password are asserted non-null.
    /// </summary>
    public async Task<bool> ValidateConnection()
    {
        var client = Client();
        {
            var logIn = await client.LoginAsync(CurrentDevice.Login!, CurrentDevice.Password!);
            if (logIn.IsSuccess)
            {
                _token = new DalsanorAccessToken(logIn.Data!.AccessToken!);
                var account = await client.AccountInfoAsync(_token);
                if (From(account).Success)
                {
                    LastReceiptNum = account.Data?.Data?.LastDocNumber ?? 0;
                    SerialNumber = account.Data?.Data?.CashboxTaxNumber;
                    return _token?.Token?.Length > 0;
                }

                return false;
            }

            return false;
        }
    }

    /// <summary>
    /// The shift is only opened after login succeeds. Any failure from either step gives false.
    /// </summary>
    public async Task<bool> Start()
    {
        if (!await ValidateConnection())
        {
            return false;
        }

        var openShiftResult = await OpenShift();
        if (openShiftResult.Success)
        {
            return true;
        }

        return false;
    }
}
