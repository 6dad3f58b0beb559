/*
 * Outcome of a terminal operation, with the saved transaction and optional error.
 */
using Ralsafen.Payment.Data.Entities;

namespace Ralsafen.Payment.Core.Application;

public record PosTerminalOperationResult(bool IsSuccess, PosTransaction PosTransaction, string? ErrorMessage = null);
