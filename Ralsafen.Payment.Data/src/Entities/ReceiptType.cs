/*
 * Receipt kinds, where Receipt and POS equal FiscalSale, which is zero and the default, and
 * OpenCashShift equals OpenShift.
 */
namespace Ralsafen.Payment.Data.Entities;

public enum ReceiptType
{
    FiscalSale = 0,
    ZReport = 20,
    XReport = 30,
    ServiceReceipt = 40,
    OpenShift = 50,
    NullReceipt = 51,
    DuplicateReceipt = 52,
    Receipt = FiscalSale,
    POS = FiscalSale,
    OpenCashShift = OpenShift
}
