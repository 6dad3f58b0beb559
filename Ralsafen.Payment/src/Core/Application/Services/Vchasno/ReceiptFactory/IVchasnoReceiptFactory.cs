/*
 * Declares how a Vchasno request receipt is built from a stored payment task together with a
 * device entity.
 */
using Kasa.Vchasno.Client.Models.Requests;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Receipt = Kasa.Vchasno.Client.Models.Requests.Receipt;

namespace Ralsafen.Payment.Core.Application.Services.Vchasno.ReceiptFactory;

public interface IVchasnoReceiptFactory
{
    Receipt Create(PaymentTask task, Device device);
}
