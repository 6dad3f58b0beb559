namespace Ralsafen.Pay.Controls;

/// <summary>
/// Record equality compares all three values, so the same dates with a different IsFull flag are
/// unequal.
/// </summary>
public record PeriodicReportArgs(DateTime From, DateTime To, Boolean IsFull);
