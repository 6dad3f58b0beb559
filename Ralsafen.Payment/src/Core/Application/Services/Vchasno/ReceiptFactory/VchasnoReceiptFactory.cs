/*
 * Builds the request receipt for the Vchasno client from a payment task. It adds one pay entry for
 * each payment kind with a positive amount, in the order cashless, card, cash, then sets the
 * task's total sum and one row per good.
 */
using Kasa.Vchasno.Client.Models;
using Kasa.Vchasno.Client.Models.Requests;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Receipt = Kasa.Vchasno.Client.Models.Requests.Receipt;
using ReceiptPayment = Kasa.Vchasno.Client.Models.Requests.ReceiptPayment;

namespace Ralsafen.Payment.Core.Application.Services.Vchasno.ReceiptFactory;

public class VchasnoReceiptFactory : IVchasnoReceiptFactory
{
    public Receipt Create(PaymentTask task, Device device)
    {
        var pays = new List<ReceiptPayment>();

        var payments = task.Receipt.ReceiptPayment;

        // A zero amount adds no entry, so a card-only payment yields a single Card pay.
        if (payments.Cashless > 0)
        {
            pays.Add(new ReceiptPayment(PaymentTypes.Cashless, payments.Cashless));
        }

        if (payments.Card > 0)
        {
            pays.Add(new ReceiptPayment(PaymentTypes.Card, payments.Card));
        }

        if (payments.Cash > 0)
        {
            pays.Add(new ReceiptPayment(PaymentTypes.Cash, payments.Cash));
        }

        // Discount is multiplied by Count, so 5 on 3 units sends 15, and goods without a Vchasno
        // tax fall back to the device's default tax group.
        return new Receipt
        {
            Sum = task.Receipt.ReceiptPayment.Sum,
            Pays = pays,
            Rows = task.Receipt.Goods.ConvertAll<Good>(s => new Good
            {
                Code = s.Code,
                Name = s.Name,
                Price = s.Cost,
                Count = s.Count,
                Discount = s.Discount * s.Count,
                TaxGroup = s.Tax?.Vchasno ?? device.DefaultTax
            })
        };
    }
}
