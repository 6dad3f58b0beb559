/*
 * Wraps a stored receipt and derives display text from it on each read: a type label, a sum
 * string, the creation time and the check id.
 */
using Ralsafen.Payment.Data.Entities;

namespace Ralsafen.Payment.Core.Application.Services.Receipts;

public class ReceiptDto
{
    private readonly Receipt _receipt;

    public ReceiptDto(Receipt receipt)
    {
        _receipt = receipt;
    }
    
    public string Type => _receipt.ReceiptType switch
    {
        ReceiptType.Receipt => _receipt.IsReturn ? "Повернення" : "Продаж",
        ReceiptType.ZReport => "Z-звіт",
        ReceiptType.XReport => "X-звіт",
        ReceiptType.OpenCashShift => "Зміну відкрито",
        ReceiptType.ServiceReceipt => "службовий чек",
        _ => "Продаж"
    };

    /// <summary>
    /// A service sum of 12.5 renders as 12.50 with the current culture's separator, shift and
    /// report types give an empty string, and a null amount gives null.
    /// </summary>
    public string? Sum => _receipt.ReceiptType switch
    {
        ReceiptType.Receipt => _receipt.Payment?.ToString(),
        ReceiptType.ServiceReceipt =>  _receipt.ServiceReceiptSum?.ToString("F2") ,
        _ => ""
    };

    public DateTimeOffset CreatedAt => _receipt.CreatedAt;
    
    public int? CheckId => _receipt.CheckId;
}
