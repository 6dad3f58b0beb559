// Stand-in for the Vchasno cloud cash register, a server that can't be had here. It reads the requests
// of stubs/Kasa.Vchasno.Client and keeps the shift, the safe and the receipts; every answer is kept
// under its tag so that a repeat by tag gives it again.
using Kasa.Vchasno.Client;
using Kasa.Vchasno.Client.Models;
using Kasa.Vchasno.Client.Models.Requests;
using Kasa.Vchasno.Client.Models.Responses;

namespace Ralsafen.Stubs.Hosts;

public sealed class VchasnoRegister(string token)
{
    private readonly Dictionary<string, object> _answers = [];
    private string _tag = "";
    private DateTimeOffset? _openedAt;
    private decimal _safe;
    private int _documents;

    public static WebApplication Create(string url, string token)
    {
        var app = StandInWebApp.CreateBuilder(url).Build();
        var register = new VchasnoRegister(token);
        app.MapPost("api/{operation}", (string operation, VchasnoRequest request, HttpRequest http) => register.Handle(operation, request, http));
        app.MapPost("api/{group}/{operation}", (string group, string operation, VchasnoRequest request, HttpRequest http) => register.Handle($"{group}/{operation}", request, http));
        return app;
    }

    /// <summary>
    /// The receipts' QR links point at this register's own address.
    /// </summary>
    public IResult Handle(string operation, VchasnoRequest request, HttpRequest http)
    {
        if (request.Token != token)
            return Results.Json(new Response<DefaultInfoResponse> { ResultAction = ResultActions.Error, ErrorText = "Невірний токен" }, statusCode: 401);

        lock (_answers)
        {
            if (operation == "repeat")
            {
                return Results.Json(request.Tag is not null && _answers.TryGetValue(request.Tag, out var kept)
                    ? kept
                    : new Response<DefaultInfoResponse> { ResultAction = ResultActions.Error, Tag = request.Tag, ErrorText = "Невідомий тег" });
            }

            _tag = string.IsNullOrEmpty(request.Tag) ? Guid.NewGuid().ToString("N") : request.Tag;
            object answer = operation switch
            {
                "settings" => Ok<DefaultInfoResponse>(new()),
                "status" => Ok(new FiscalRegisterStatusResponse { Safe = _safe, OpenedAt = _openedAt }),
                "shift/open" => _openedAt.HasValue ? Refuse<DefaultInfoResponse>("Зміна вже відкрита") : OpenShift(),
                "reports/x" => _openedAt.HasValue ? Ok<ReportResponse>(new()) : Refuse<ReportResponse>("Зміна не відкрита"),
                "reports/z" => _openedAt.HasValue ? CloseShift() : Refuse<ReportResponse>("Зміна не відкрита"),
                "receipts/sale" => Receipt(request.Receipt, 1, http),
                "receipts/return" => Receipt(request.Receipt, -1, http),
                "safe/in" => Cash(request.ServiceCash?.Sum ?? 0),
                "safe/out" => Cash(-(request.ServiceCash?.Sum ?? 0)),
                _ => Refuse<DefaultInfoResponse>("Невідома операція"),
            };
            _answers[_tag] = answer;
            return Results.Json(answer);
        }
    }

    private Response<DefaultInfoResponse> OpenShift()
    {
        _openedAt = DateTimeOffset.Now;
        return Ok<DefaultInfoResponse>(new());
    }

    private Response<ReportResponse> CloseShift()
    {
        _openedAt = null;
        return Ok<ReportResponse>(new());
    }

    /// <summary>
    /// A sale (sign 1) or return (sign -1) on an open shift whose payments cover the rows' sum; its
    /// cash goes into or out of the safe.
    /// </summary>
    private Response<ReceiptResponse> Receipt(Receipt? receipt, int sign, HttpRequest http)
    {
        if (!_openedAt.HasValue)
            return Refuse<ReceiptResponse>("Зміна не відкрита");
        if (receipt is null || receipt.Rows.Count == 0)
            return Refuse<ReceiptResponse>("Чек без товарів");
        var rows = receipt.Rows.Sum(x => Math.Round(x.Price * x.Count - x.Discount, 2));
        if (receipt.Pays.Exists(x => x.Sum <= 0) || receipt.Pays.Sum(x => x.Sum) < rows)
            return Refuse<ReceiptResponse>("Оплата не покриває суму чека");
        var cash = receipt.Pays.Where(x => x.Type == PaymentTypes.Cash).Sum(x => x.Sum) * sign;
        if (_safe + cash < 0)
            return Refuse<ReceiptResponse>("Недостатньо готівки в сейфі");
        _safe += cash;
        // Document numbers start again from 4000000001 each time the process starts, so fiscal
        // numbers repeat across restarts, unlike a real register's, which are unique.
        var docCode = $"{4000000000 + ++_documents}";
        return Ok(new ReceiptResponse { DocCode = docCode, Qr = $"{http.Scheme}://{http.Host}/check/{docCode}" });
    }

    private Response<DefaultInfoResponse> Cash(decimal sum)
    {
        if (!_openedAt.HasValue)
            return Refuse<DefaultInfoResponse>("Зміна не відкрита");
        if (sum == 0 || _safe + sum < 0)
            return Refuse<DefaultInfoResponse>("Невірна сума");
        _safe += sum;
        return Ok<DefaultInfoResponse>(new());
    }

    private Response<T> Ok<T>(T info) => new() { ResultAction = ResultActions.Ok, Info = info, Tag = _tag };

    private Response<T> Refuse<T>(string error) => new() { ResultAction = ResultActions.Error, ErrorText = error, Tag = _tag };
}
