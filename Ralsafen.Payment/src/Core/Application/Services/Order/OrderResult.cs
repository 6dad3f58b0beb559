/*
 * Result of a completed order: the stored receipt, the updated task and, only when a print ran,
 * the driver's printing result.
 */
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Ralsafen.Payment.Services;

namespace Ralsafen.Payment.Core.Application.Services.Order;

public record OrderResult(Receipt Receipt, PaymentTask Task, DriverPaymentResult? DriverResult = null);
