// Stand-in for the Artsoft fiscal-printer driver (a Windows COM driver for the classic printers, a
// device that can't be had here). It implements the core's IArtsoftProviderFactory and IArtsoftProvider
// as an in-memory fiscal printer per device. A refused call returns false and leaves its code and text
// for GetFailed.
using System.Collections.Concurrent;
using System.Globalization;
using Ralsafen.Payment.Core.Application.Driver;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Ralsafen.Payment.Services;

namespace Ralsafen.Stubs.Artsoft;

/// <summary>
/// One printer per device (by its UniqId), kept while the program runs.
/// </summary>
public class ArtsoftProviderFactory : IArtsoftProviderFactory
{
    private readonly ConcurrentDictionary<Guid, ArtsoftFiscalPrinter> _printers = new();

    public IArtsoftProvider Create(Device device) => _printers.GetOrAdd(device.UniqId, _ => new ArtsoftFiscalPrinter(device));
}

public class ArtsoftFiscalPrinter(Device device) : IArtsoftProvider
{
    public const int NotOpen = 1, ReceiptState = 2, WrongValue = 3, NotPaid = 4, NoCash = 5, NoConnection = 6;

    private record Payment(int Type, decimal Sum);

    private readonly List<decimal> _items = [];
    private readonly List<Payment> _payments = [];
    private bool _receiptOpen;
    private bool _isReturn;
    private decimal _cash, _card;
    private DriverResult _failed = new(false, 0, "");

    public DriverStatus DriverStatus { get; private set; }
    public double Cash => (double)_cash;
    public double Card => (double)_card;
    public string SN { get; } = $"AS{device.UniqId.ToString("N")[..8].ToUpperInvariant()}";
    public int LastReceiptNum { get; private set; }
    public int SmenNum { get; private set; } = 1;

    /// <summary>
    /// Opens the printer over its COM port or its IP address and port; without them it is refused.
    /// </summary>
    public bool Start()
    {
        var reachable = device.ConnectionType == ConnectionType.Serial
            ? !string.IsNullOrEmpty(device.ComPortName)
            : !string.IsNullOrEmpty(device.IpAddress) && device.Port > 0;
        if (!reachable)
            return Refuse(NoConnection, "No connection to the printer");
        DriverStatus = DriverStatus.Openned;
        return true;
    }

    public DriverResult GetFailed() => _failed;

    public bool beginFiscalReceipt(int checkType, string cashierName)
    {
        if (!Ready())
            return false;
        if (checkType is not (0 or 1))
            return Refuse(WrongValue, "Unknown receipt type");
        _receiptOpen = true;
        _isReturn = checkType == 1;
        _items.Clear();
        _payments.Clear();
        return true;
    }

    /// <summary>
    /// Tax groups run from 1 to 12; the discount sum is signed (negative lowers the line), the
    /// percent discount lowers it further.
    /// </summary>
    public bool printRecItem(string name, double price, double count, int tax, double sumDiscount, double perDiscount)
    {
        if (!InReceipt())
            return false;
        if (string.IsNullOrEmpty(name) || price < 0 || count <= 0 || tax is < 1 or > 12)
            return Refuse(WrongValue, "Wrong item");
        var line = (decimal)price * (decimal)count + (decimal)sumDiscount;
        line -= Math.Round(line * (decimal)perDiscount / 100, 2);
        if (line < 0)
            return Refuse(WrongValue, "The discount exceeds the item");
        _items.Add(Math.Round(line, 2));
        return true;
    }

    /// <summary>
    /// Payment types: 0 cash, 2 cashless, 3 card.
    /// </summary>
    public bool printRecTotal(double sum, int type)
    {
        if (!InReceipt())
            return false;
        if (sum <= 0 || type is not (0 or 2 or 3))
            return Refuse(WrongValue, "Wrong payment");
        _payments.Add(new Payment(type, (decimal)sum));
        return true;
    }

    public bool printRecTotalCard(double sum, string merchId, string terminalId, double com, string oper, string epz, string plat, string avtor, string rrn)
        => printRecTotal(sum, 3);

    public bool printRecTotalCard(decimal sum, PosTransaction transaction) => printRecTotal((double)sum, 3);

    public bool printRecTotalCard(decimal sum, GambitPaymentInformation transaction) => printRecTotal((double)sum, 3);

    /// <summary>
    /// Closes the receipt once it is paid in full; cash beyond the total is change. The receipt's
    /// number and the shift's cash and card totals move then (a return takes them back).
    /// </summary>
    public bool endFiscalReceipt()
    {
        if (!InReceipt())
            return false;
        var total = _items.Sum();
        var paid = _payments.Sum(x => x.Sum);
        var nonCash = paid - _payments.Where(x => x.Type == 0).Sum(x => x.Sum);
        if (paid < total || nonCash > total)
            return Refuse(NotPaid, "The receipt is not paid in full");
        var sign = _isReturn ? -1 : 1;
        var cash = (total - nonCash) * sign;
        if (_cash + cash < 0)
            return Refuse(NoCash, "Not enough cash in the drawer");
        _cash += cash;
        _card += _payments.Where(x => x.Type == 3).Sum(x => x.Sum) * sign;
        _receiptOpen = false;
        LastReceiptNum++;
        return true;
    }

    public bool printRecVoid()
    {
        if (!InReceipt())
            return false;
        _receiptOpen = false;
        return true;
    }

    public bool printXReport() => Ready();

    /// <summary>
    /// Zeroes the shift's totals and starts the next shift.
    /// </summary>
    public bool printZReport()
    {
        if (!Ready())
            return false;
        _cash = _card = 0;
        SmenNum++;
        return true;
    }

    public bool printNullReceipt()
    {
        if (!Ready())
            return false;
        LastReceiptNum++;
        return true;
    }

    public bool printDuplicateReceipt()
    {
        if (!Ready())
            return false;
        return LastReceiptNum > 0 || Refuse(WrongValue, "No receipt to copy");
    }

    /// <summary>
    /// Dates as ddMMyy, the first not after the second.
    /// </summary>
    public bool printPeriodicReport(int type, string from, string to)
    {
        if (!Ready())
            return false;
        var valid = DateTime.TryParseExact(from, "ddMMyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var start)
            & DateTime.TryParseExact(to, "ddMMyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var end);
        return (valid && start <= end && type is 0 or 1) || Refuse(WrongValue, "Wrong report period");
    }

    /// <summary>
    /// Reports are numbered from 0; a negative number names none.
    /// </summary>
    public bool printReport(int type) => Ready() && (type >= 0 || Refuse(WrongValue, "Unknown report"));

    /// <summary>
    /// Service cash in (positive) or out (negative, at most the cash in the drawer).
    /// </summary>
    public bool printRecCash(double sum)
    {
        if (!Ready())
            return false;
        if (sum == 0 || _cash + (decimal)sum < 0)
            return Refuse(NoCash, "Wrong service sum");
        _cash += (decimal)sum;
        return true;
    }

    public void Dispose() => DriverStatus = DriverStatus.Closed;

    private bool Ready()
    {
        if (DriverStatus != DriverStatus.Openned)
            return Refuse(NotOpen, "The printer is not open");
        return !_receiptOpen || Refuse(ReceiptState, "A receipt is open");
    }

    private bool InReceipt()
    {
        if (DriverStatus != DriverStatus.Openned)
            return Refuse(NotOpen, "The printer is not open");
        return _receiptOpen || Refuse(ReceiptState, "No receipt is open");
    }

    private bool Refuse(int code, string text)
    {
        _failed = new DriverResult(false, code, text);
        return false;
    }
}
