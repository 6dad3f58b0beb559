/*
 * Exception for a failed order, carrying the PaymentTask as it stood when the failure happened, so
 * callers can still read its receipt id and status.
 */
using Ralsafen.Payment.Data.Models;
using Ralsafen.Payment.Services;

namespace Ralsafen.Payment.Core.Application.Services.Order;

public class OrderException : Exception
{
    public OrderException(PaymentTask paymentTask) : base("OrderError")
    {
        PaymentTask = paymentTask;
    }
    public OrderException(PaymentTask paymentTask, Exception innerException) : base("OrderError", innerException)
    {
        PaymentTask = paymentTask;
    }

    public PaymentTask PaymentTask { get; }
}
