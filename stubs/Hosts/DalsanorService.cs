// Stand-in for the Dalsanor cloud fiscal service, a server that can't be had here. Every operation is a
// POST to v2 whose body carries requestData with checkData.check_type; the answers take the shapes the
// client reads (code, message and the fields of each reply). Code 0 is success.
using System.Text.Json.Nodes;

namespace Ralsafen.Stubs.Hosts;

public sealed class DalsanorService(string name, string password)
{
    private const int Sale = 1, XReport = 12, ZReport = 13, ShiftStatus = 14, OpenShift = 15, Login = 40, GetInfo = 41, Return = 100;
    public const string CashboxTaxNumber = "DLS-0001";

    private record Document(int Number, string LongId, decimal Sum);

    private readonly HashSet<string> _tokens = [];
    private readonly List<Document> _documents = [];
    private DateTime? _shiftOpenedAt;
    private int _shiftDocuments;

    public static WebApplication Create(string url, string name, string password)
    {
        var app = StandInWebApp.CreateBuilder(url).Build();
        var service = new DalsanorService(name, password);
        app.MapPost("v2", (JsonObject body) => service.Handle(body));
        return app;
    }

    public IResult Handle(JsonObject body)
    {
        var request = body["requestData"] as JsonObject;
        var type = request?["checkData"]?["check_type"]?.GetValue<int>();
        lock (_tokens)
        {
            if (type == Login)
            {
                if (request?["name"]?.GetValue<string>() != name || request?["password"]?.GetValue<string>() != password)
                    return Results.Json(new JsonObject { ["code"] = 401, ["message"] = "Wrong name or password" }, statusCode: 401);
                var token = Guid.NewGuid().ToString("N");
                _tokens.Add(token);
                return Answer(new JsonObject { ["access_token"] = token });
            }
            if (request?["access_token"]?.GetValue<string>() is not { } accessToken || !_tokens.Contains(accessToken))
                return Results.Json(new JsonObject { ["code"] = 401, ["message"] = "Unauthorized" }, statusCode: 401);

            switch (type)
            {
                case GetInfo:
                    return Answer(new JsonObject
                    {
                        ["data"] = new JsonObject
                        {
                            ["cashbox_tax_number"] = CashboxTaxNumber,
                            ["cashbox_factory_number"] = "FN-0001",
                            ["company_name"] = "Clinic",
                            ["last_doc_number"] = _documents.Count,
                            ["state"] = "ACTIVE",
                        }
                    });
                case ShiftStatus:
                    return Answer(new JsonObject
                    {
                        ["shiftStatus"] = _shiftOpenedAt.HasValue,
                        ["desc"] = _shiftOpenedAt.HasValue ? "open" : "closed",
                        ["serial"] = CashboxTaxNumber,
                        ["shift_open_time"] = _shiftOpenedAt?.ToString("yyyy-MM-dd HH:mm:ss"),
                    });
                case OpenShift:
                    if (_shiftOpenedAt.HasValue)
                        return Refuse(3, "The shift is already open");
                    _shiftOpenedAt = DateTime.Now;
                    _shiftDocuments = 0;
                    return Answer([]);
                case XReport or ZReport:
                    if (!_shiftOpenedAt.HasValue)
                        return Refuse(2, "The shift is closed");
                    if (type == ZReport)
                        _shiftOpenedAt = null;
                    return Answer([]);
                case Sale or Return:
                    return Issue(type == Return, request);
                default:
                    return Refuse(9, "Unknown check type");
            }
        }
    }

    /// <summary>
    /// A sale or a return (doc_type money_back, its parentDocument the sale's long id) on an open shift
    /// whose payments and items both add up to its sum.
    /// </summary>
    private IResult Issue(bool isReturn, JsonObject request)
    {
        if (!_shiftOpenedAt.HasValue)
            return Refuse(2, "The shift is closed");
        var parameters = request["tokenData"]?["parameters"];
        if (parameters?["doc_type"]?.GetValue<string>() != (isReturn ? "money_back" : "sale") || parameters["data"] is not JsonObject receipt)
            return Refuse(4, "Wrong document type");

        decimal Sum(JsonNode? node, string field) => node?[field]?.GetValue<decimal>() ?? 0;
        var sum = Sum(receipt, "sum");
        var paid = Sum(receipt, "cashSum") + Sum(receipt, "cashlessSum") + Sum(receipt, "prepaymentSum") + Sum(receipt, "creditSum") + Sum(receipt, "bonusSum");
        var items = (receipt["items"] as JsonArray ?? []).Sum(x => Sum(x, "itemSum"));
        if (sum <= 0 || paid != sum || items != sum)
            return Refuse(5, "The sums do not add up");

        if (isReturn)
        {
            var parent = _documents.Find(x => x.LongId == receipt["parentDocument"]?.GetValue<string>());
            if (parent is null || parent.Sum < sum || receipt["refund_short_document_id"]?.GetValue<string>() != parent.LongId[..12])
                return Refuse(6, "The sale to return is not found");
        }

        var document = new Document(_documents.Count + 1, Guid.NewGuid().ToString("N"), sum);
        _documents.Add(document);
        return Answer(new JsonObject
        {
            ["document_number"] = document.Number,
            ["long_id"] = document.LongId,
            ["short_id"] = document.LongId[..12],
            ["shift_document_number"] = ++_shiftDocuments,
        });
    }

    private static IResult Answer(JsonObject answer)
    {
        answer["code"] = 0;
        answer["message"] = "OK";
        return Results.Json(answer);
    }

    private static IResult Refuse(int code, string message) => Results.Json(new JsonObject { ["code"] = code, ["message"] = message });
}
