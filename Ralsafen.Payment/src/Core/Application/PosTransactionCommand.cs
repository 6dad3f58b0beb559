/*
 * Inputs for running a payment task's receipt on a given terminal for an amount.
 */
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;

namespace Ralsafen.Payment.Core.Application;

public record PosTransactionCommand(Device Device, decimal Amount, PaymentTask Task, int PosTerminalId);
