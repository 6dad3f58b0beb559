namespace Ralsafen.Pay.Services.HostedServices;

/// <summary>
/// Class PaymentJobResult.
/// </summary>
/// <param name="IsSuccess"></param>
/// <param name="ErrorMessage"></param>
public record PaymentJobResult(bool IsSuccess, string? ErrorMessage)
{
    /// <summary>
    /// Shared success result. Record equality makes it equal to any new (true, null).
    /// </summary>
    public static readonly PaymentJobResult Success = new PaymentJobResult(true, null);
}
