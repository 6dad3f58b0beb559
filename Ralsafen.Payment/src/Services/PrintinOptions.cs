namespace Ralsafen.Payment.Services;

/// <summary>
/// Printing options for a run; the POS terminal is used unless turned off.
/// </summary>
public record PrintinOptions(string Caisher, bool UsePosTerminal = true);
