// Stand-in for a Privat24 card terminal (JSON protocol), a device that can't be had here. Such a
// terminal listens on TCP; each message is one JSON object ended by a zero byte.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace Ralsafen.Stubs.Hosts;

public sealed class Privat24Terminal(int port)
{
    public const string TerminalId = "PB000001";

    private record Purchase(string Invoice, string Rrn, decimal Amount)
    {
        public decimal Returned { get; set; }
        public bool Cancelled { get; set; }
    }

    private readonly List<Purchase> _purchases = [];
    private readonly TcpListener _listener = new(IPAddress.Loopback, port);

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public void Start() => _listener.Start();

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        Start();
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                var client = await _listener.AcceptTcpClientAsync(cancellationToken);
                _ = ServeAsync(client, cancellationToken);
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            _listener.Stop();
        }
    }

    private async Task ServeAsync(TcpClient client, CancellationToken cancellationToken)
    {
        using var _ = client;
        var stream = client.GetStream();
        var pending = new List<byte>();
        var buffer = new byte[4096];
        try
        {
            int read;
            while ((read = await stream.ReadAsync(buffer, cancellationToken)) > 0)
            {
                pending.AddRange(buffer.AsSpan(0, read));
                int end;
                while ((end = pending.IndexOf(0)) >= 0)
                {
                    var text = Encoding.UTF8.GetString(pending.GetRange(0, end).ToArray());
                    pending.RemoveRange(0, end + 1);
                    if (string.IsNullOrWhiteSpace(text) || JsonNode.Parse(text) is not JsonObject request)
                        continue;
                    var answer = Handle(request);
                    await stream.WriteAsync(Encoding.UTF8.GetBytes(answer.ToJsonString() + "\0"), cancellationToken);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Purchase, Refund by RRN, Withdrawal (cancel by invoice number), WithdrawalPartly (partial
    /// return by invoice number), GetTerminalInfo, PingDevice and ServiceMessage. A refusal sets error
    /// with a response code: 1000 for a wrong amount, 1002 for an unknown or spent transaction.
    /// </summary>
    private JsonObject Handle(JsonObject request)
    {
        var method = request["method"]?.GetValue<string>() ?? "";
        var parameters = request["params"] as JsonObject;
        string? Param(string name) => parameters?[name]?.GetValue<string>();
        var amountIsValid = decimal.TryParse(Param("amount"), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount) && amount > 0;

        lock (_purchases)
        {
            switch (method)
            {
                case "PingDevice":
                    return Answer(method, new JsonObject { ["code"] = "00", ["responseCode"] = "0000" });
                case "ServiceMessage":
                    return Answer(method, new JsonObject { ["msgType"] = Param("msgType") });
                case "GetTerminalInfo":
                    return Answer(method, new JsonObject { ["version"] = "stand-in 1.0", ["terminalId"] = TerminalId });
                case "Purchase":
                    if (!amountIsValid)
                        return Refuse(method, "1000", "Невірна сума");
                    var purchase = new Purchase((_purchases.Count + 1).ToString("D6"), $"{DateTime.Now:yyMMdd}{_purchases.Count + 1:D6}", amount);
                    _purchases.Add(purchase);
                    return Approve(method, purchase, amount, "1");
                case "Refund":
                    var byRrn = _purchases.Find(x => x.Rrn == Param("rrn") && !x.Cancelled);
                    return Return(method, byRrn, amountIsValid, amount);
                case "WithdrawalPartly":
                    var byInvoice = _purchases.Find(x => x.Invoice == Param("invoiceNumber") && !x.Cancelled);
                    return Return(method, byInvoice, amountIsValid, amount);
                case "Withdrawal":
                    var cancelled = _purchases.Find(x => x.Invoice == Param("invoiceNumber") && !x.Cancelled && x.Returned == 0);
                    if (cancelled is null)
                        return Refuse(method, "1002", "Транзакцію не знайдено");
                    cancelled.Cancelled = true;
                    return Approve(method, cancelled, cancelled.Amount, "3");
                default:
                    return Refuse(method, "1008", "Операція не підтримується");
            }
        }
    }

    private JsonObject Return(string method, Purchase? purchase, bool amountIsValid, decimal amount)
    {
        if (!amountIsValid)
            return Refuse(method, "1000", "Невірна сума");
        if (purchase is null || purchase.Returned + amount > purchase.Amount)
            return Refuse(method, "1002", "Транзакцію не знайдено");
        purchase.Returned += amount;
        return Approve(method, purchase, amount, "2");
    }

    private static JsonObject Approve(string method, Purchase purchase, decimal amount, string transactionType)
    {
        var now = DateTime.Now;
        return Answer(method, new JsonObject
        {
            ["amount"] = amount.ToString("F2", CultureInfo.InvariantCulture),
            ["approvalCode"] = $"P{purchase.Invoice}",
            ["rrn"] = purchase.Rrn,
            ["invoiceNumber"] = purchase.Invoice,
            ["terminalId"] = TerminalId,
            ["merchant"] = "PRIVAT-MERCHANT",
            ["pan"] = "414949******0001",
            ["paymentSystem"] = "VISA",
            ["bankAcquirer"] = "PrivatBank",
            ["issuerName"] = "VISA",
            ["date"] = now.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture),
            ["time"] = now.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
            ["signVerif"] = "0",
            ["txnType"] = transactionType,
            ["responseCode"] = "0000",
        });
    }

    private static JsonObject Refuse(string method, string code, string description)
    {
        var answer = Answer(method, new JsonObject { ["responseCode"] = code });
        answer["error"] = true;
        answer["errorDescription"] = description;
        return answer;
    }

    private static JsonObject Answer(string method, JsonObject parameters) => new()
    {
        ["method"] = method,
        ["step"] = 0,
        ["params"] = parameters,
        ["error"] = false,
        ["errorDescription"] = "",
    };
}
