namespace Ralsafen.Pay.Controls;

/// <summary>
/// Record equality compares all three values, so the same dates with a different IsFool flag are
/// unequal.
/// </summary>
public record PeriodicReportArgs(DateTime From, DateTime To, Boolean IsFool);
