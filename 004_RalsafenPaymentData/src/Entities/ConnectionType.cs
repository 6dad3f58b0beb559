namespace Ralsafen.Payment.Data.Entities;

/// <summary>
/// Stored values; reordering or renumbering changes meaning of saved rows.
/// </summary>
public enum ConnectionType
{
    COM = 0,
    TCP = 1,
    HTTP = 2
}
