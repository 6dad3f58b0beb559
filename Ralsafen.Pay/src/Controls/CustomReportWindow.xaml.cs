/*
 * Defines a record that carries one integer index, compared by value.
 */
namespace Ralsafen.Pay.Controls;

public record CustomReportArgs(Int32 Index);
