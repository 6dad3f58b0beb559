/*
 * Inputs for force-cancelling a stored terminal transaction on one terminal.
 */
using Ralsafen.Payment.Data.Entities;

namespace Ralsafen.Payment.Core.Application;

public record PosCancelCommand(Device Device, PosTransaction PosTransaction, int PosTerminalId);
