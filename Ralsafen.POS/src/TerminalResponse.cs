/*
 * Turns a terminal's reply from either of two protocols into one set of nullable properties, so
 * callers read success, identifiers, card data and time the same way whichever protocol answered.
 * Each constructor copies what its source supplies and leaves the rest at their defaults.
 */
using System.Globalization;
using Ralsafen.POS.Privat24.Tcp;
using Ralsafen.POS.TransactionSystems;

namespace Ralsafen.POS;

/// <summary>
/// A terminal's answer to one operation, whatever its protocol.
/// </summary>
public class TerminalResponse
{
    public bool IsSuccess { get; set; }
    public string? ErrorMessage { get; set; }
    public DateTime? At { get; set; }
    public string? AuthCode { get; set; }
    public int? CurrencyNumber { get; set; }
    public string? Rrn { get; set; }
    public string? MerchId { get; set; }
    public string? TerminalId { get; set; }
    public string? CardName { get; set; }
    public string? BankName { get; set; }
    public string? CardNumber { get; set; }
    public string? SessionNumber { get; set; }
    public string? CheckNumber { get; set; }
    public string? PaymentSystem { get; set; }
    public bool SignatureRequired { get; set; }
    public decimal? TransactionFee { get; set; }

    /// <summary>
    /// Leaves every property at its default, IsSuccess false, for callers that fill the response
    /// themselves.
    /// </summary>
    public TerminalResponse()
    {
    }

    /// <summary>
    /// The fee comes in minor units, as the amounts of that protocol do.
    /// </summary>
    public TerminalResponse(ProtocolResponseMessage message)
    {
        IsSuccess = message.IsOk();
        SignatureRequired = message.IsSignatureRequired;
        SessionNumber = message.SessionNumber?.ToString();
        CheckNumber = message.ChequeNumber;
        Rrn = message.Rrn;
        AuthCode = message.AuthorCode;
        CardNumber = message.PAN;
        CardName = message.CardName;
        TerminalId = message.TerminalId;
        MerchId = message.MerchId;
        CurrencyNumber = message.Currency;
        // Dividing by 100m shifts two decimal places, so a fee of 250 becomes 2.50 in major units.
        TransactionFee = message.FeeAmount / 100m;
        At = message.DATE_TIME_TRANS;
    }

    /// <summary>
    /// The date and time come as "dd.MM.yyyy" and "HH:mm:ss"; the signature flag is "1" when a
    /// signature is required.
    /// </summary>
    public TerminalResponse(Privat24TransactionMessageResult result)
    {
        // A missing Params is replaced by an empty object, so the field reads below need no null
        // checks.
        var data = result.Params ?? new Privat24MessageData();
        IsSuccess = !result.Error;
        // The description is copied only on error; a successful reply always has a null
        // ErrorMessage.
        ErrorMessage = result.Error ? result.ErrorDescription : null;
        AuthCode = data.ApprovalCode;
        Rrn = data.Rrn;
        CheckNumber = data.InvoiceNumber;
        TerminalId = data.TerminalId;
        MerchId = data.Merchant;
        CardNumber = data.Pan;
        PaymentSystem = data.PaymentSystem;
        BankName = data.BankAcquirer;
        // The two parts are joined with a space and parsed in the invariant culture. If either
        // part is missing or malformed, the parse fails and At stays null instead of throwing. A
        // parsed value is marked as local time.
        At = DateTime.TryParseExact($"{data.Date} {data.Time}", "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var at) ? at : null;
        SignatureRequired = data.SignVerif == "1";
    }
}
