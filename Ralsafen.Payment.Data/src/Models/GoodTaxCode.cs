namespace Ralsafen.Payment.Data.Models;

/// <summary>
/// An item's tax code: Classic for the Artsoft printers, Vchasno for the cloud register. A record, so
/// stored values compare by value.
/// </summary>
public record GoodTaxCode(int? Classic, int? Vchasno);
