/*
 * Per-order settings: two payment-task callbacks that default to no-ops, so callers can await them
 * without null checks, an optional cashier and a POS-terminal flag.
 */
using Ralsafen.Payment.Data.Models;

namespace Ralsafen.Payment.Core.Application.Services.Order;

public class OrderOptions
{
    public Func<PaymentTask, CancellationToken, Task> Started { get; init; } = (_, _) => Task.CompletedTask;
    public Func<PaymentTask, CancellationToken, Task> Begin { get; init; } = (_, _) => Task.CompletedTask;
    public string? Cashier { get; init; }
    public bool UsePosTerminal { get; init; } = false;
}
