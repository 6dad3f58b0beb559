/*
 * Carries the cashier name and whether to use the POS terminal, true by default.
 */
namespace Ralsafen.Payment.Services;

public record PrintingOptions(string Cashier, bool UsePosTerminal = true);
