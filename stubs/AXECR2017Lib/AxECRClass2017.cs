// Stand-in for the Servus (SSI 990) terminal's COM library AXECR2017Lib, which no registry serves and
// which needs Windows COM. It has only the members ServusSystemTerminal calls and simulates the terminal
// behind them in memory: purchases, refunds by RRN and voids by invoice number.
namespace AXECR2017Lib;

public delegate void ProcessingNewTrxEventHandler(uint authCode);

public interface AxECRClass2017
{
    event ProcessingNewTrxEventHandler ProcessingNewTrx;
    int TransportType { get; set; }
    string PosIP { get; set; }
    ushort PosPort { get; set; }
    int CurrencyCode { get; set; }
    /// <summary>The original RRN a refund (a purchase with a negative amount) refers to.</summary>
    ulong RRN { get; set; }
    string LastTrxApprovalCode { get; }
    string LastTrxRRN { get; }
    string LastTrxMerchantId { get; }
    string LastTrxTerminalID { get; }
    string LastTrxCardName { get; }
    string LastTrxNameBank { get; }
    string LastTrxPAN { get; }
    int LastTrxInvoceNumber { get; }
    string LastTrxIssuerName { get; }
    uint PosOpen(int comPort);
    void PosClose();
    void SetPurchTimeout(int seconds);
    uint PosPurchaseInterrupt(double amount, int merchantIndex);
    uint PosVoidInterrupt(int invoiceNumber);
}

public class AxECRClass2017Class : AxECRClass2017
{
    /// <summary>Codes the event carries: 0 approves, the others refuse.</summary>
    public const uint Approved = 0, DeviceClosed = 1, UnknownTransaction = 2;

    private record Transaction(int Invoice, string Rrn, double Amount)
    {
        public bool Voided { get; set; }
    }

    private readonly List<Transaction> _transactions = [];
    private bool _open;

    public event ProcessingNewTrxEventHandler? ProcessingNewTrx;
    public int TransportType { get; set; }
    public string PosIP { get; set; } = "";
    public ushort PosPort { get; set; }
    public int CurrencyCode { get; set; }
    public ulong RRN { get; set; }
    public string LastTrxApprovalCode { get; private set; } = "";
    public string LastTrxRRN { get; private set; } = "";
    public string LastTrxMerchantId { get; } = "SSI-MERCHANT";
    public string LastTrxTerminalID { get; } = "SSI00001";
    public string LastTrxCardName { get; private set; } = "";
    public string LastTrxNameBank { get; private set; } = "";
    public string LastTrxPAN { get; private set; } = "";
    public int LastTrxInvoceNumber { get; private set; }
    public string LastTrxIssuerName { get; private set; } = "";
    public int PurchaseTimeout { get; private set; }

    public uint PosOpen(int comPort)
    {
        _open = true;
        return 0;
    }

    public void PosClose() => _open = false;

    public void SetPurchTimeout(int seconds) => PurchaseTimeout = seconds;

    /// <summary>
    /// A positive amount buys; a negative one refunds the purchase whose RRN was set before.
    /// </summary>
    public uint PosPurchaseInterrupt(double amount, int merchantIndex)
    {
        if (!_open)
            return Finish(DeviceClosed, null);
        if (amount >= 0)
            return Finish(Approved, Add(amount));
        var original = _transactions.Find(x => x.Rrn == RRN.ToString() && x.Amount > 0 && !x.Voided);
        return original is null ? Finish(UnknownTransaction, null) : Finish(Approved, Add(amount));
    }

    public uint PosVoidInterrupt(int invoiceNumber)
    {
        if (!_open)
            return Finish(DeviceClosed, null);
        var transaction = _transactions.Find(x => x.Invoice == invoiceNumber && !x.Voided);
        if (transaction is null)
            return Finish(UnknownTransaction, null);
        transaction.Voided = true;
        return Finish(Approved, transaction);
    }

    private Transaction Add(double amount)
    {
        var invoice = _transactions.Count + 1;
        var transaction = new Transaction(invoice, (100000000000L + Random.Shared.Next(1, int.MaxValue)).ToString(), amount);
        _transactions.Add(transaction);
        return transaction;
    }

    /// <summary>
    /// Fills the last-transaction values from the operation, raises the event with the code and
    /// reports the request as taken.
    /// </summary>
    private uint Finish(uint code, Transaction? transaction)
    {
        LastTrxInvoceNumber = transaction?.Invoice ?? 0;
        LastTrxRRN = transaction?.Rrn ?? "";
        LastTrxApprovalCode = transaction is null ? "" : $"{transaction.Invoice:D6}";
        LastTrxPAN = transaction is null ? "" : "4111********1111";
        LastTrxCardName = transaction is null ? "" : "VISA";
        LastTrxIssuerName = transaction is null ? "" : "VISA";
        LastTrxNameBank = transaction is null ? "" : "SSI BANK";
        ProcessingNewTrx?.Invoke(code);
        return 0;
    }
}
