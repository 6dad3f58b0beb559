namespace Ralsafen.POS;

/// <summary>
/// The operations a terminal runs; amounts are in the currency's major units.
/// </summary>
public record SaleCommand(decimal Amount, string CurrencyCode, string? Merchant);

public record RefundCommand(decimal Amount, string? Rrn, string? ChequeNumber, string CurrencyCode, string? Merchant);

public record CancelOperationWithinDay(decimal Amount, string? ChequeNumber, string CurrencyCode, string? Merchant);

public record CancelOperation(decimal Amount, string? Rrn, string? ChequeNumber, string CurrencyCode);
