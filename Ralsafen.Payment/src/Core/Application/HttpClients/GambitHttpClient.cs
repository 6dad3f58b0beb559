using System.Net.Http.Headers;
using System.Net.Http.Json;
using Ralsafen.Payment.Core.Application.Context;

namespace Ralsafen.Payment.Core.Application.HttpClients;

/// <summary>
/// A Vchasno receipt's fiscal data for the booking server.
/// </summary>
public record UpdateVchasnoReceipt(int BookingId, string? DocCode, string? Qr);

/// <summary>
/// Typed HttpClient to the booking server at the configured host, as the signed-in user.
/// </summary>
public class GambitHttpClient(HttpClient client, ApplicationContext context)
{
    /// <summary>
    /// True when the booking server accepted the fiscal data of the receipt with that tag.
    /// </summary>
    public async Task<bool> UpdateVchasno(string? tag, UpdateVchasnoReceipt receipt, CancellationToken cancellationToken = default)
    {
        var address = new Uri(context.Configuration!.Host!, $"api/payment/vchasno/{Uri.EscapeDataString(tag ?? "")}");
        using var request = new HttpRequestMessage(HttpMethod.Post, address) { Content = JsonContent.Create(receipt) };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", context.User?.AccessToken);
        using var response = await client.SendAsync(request, cancellationToken);
        return response.IsSuccessStatusCode;
    }
}
