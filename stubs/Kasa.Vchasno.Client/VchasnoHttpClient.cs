// Replacement for the Vchasno register client library Kasa.Vchasno.Client, which no registry serves:
// the members the core calls, talking JSON over HTTP to the register (stubs/Hosts has a stand-in for it).
// Every request carries the options' token, device and source and a tag; an empty tag asks the register
// to give one, and the answer carries it.
using System.Net.Http.Json;
using Kasa.Vchasno.Client.Models;
using Kasa.Vchasno.Client.Models.Requests;
using Kasa.Vchasno.Client.Models.Responses;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Kasa.Vchasno.Client;

public class VchasnoOptions
{
    public string? Token { get; set; }
    public string? Device { get; set; }
    public string? Source { get; set; }
}

/// <summary>The body of every request to the register.</summary>
public record VchasnoRequest(string? Token, string? Device, string? Source, string? Tag, Receipt? Receipt = null, ServiceCash? ServiceCash = null);

public interface IVchasnoHttpClient
{
    Task<Response<DefaultInfoResponse>> GetSettingsAsync(CancellationToken cancellationToken = default);
    Task<Response<DefaultInfoResponse>> OpenShiftAsync(string tag, CancellationToken cancellationToken = default);
    Task<Response<ReportResponse>> XReportAsync(string tag, CancellationToken cancellationToken = default);
    Task<Response<ReportResponse>> ZReportAsync(string tag, CancellationToken cancellationToken = default);
    Task<Response<FiscalRegisterStatusResponse>> GetStatusAsync(CancellationToken cancellationToken = default);
    Task<Response<ReceiptResponse>> SaleAsync(Receipt receipt, string tag, CancellationToken cancellationToken = default);
    Task<Response<ReceiptResponse>> ReturnAsync(Receipt receipt, string tag, CancellationToken cancellationToken = default);
    Task<Response<TResponse>> RepeatAsync<TResponse>(string tag, CancellationToken cancellationToken = default) where TResponse : BaseInfoResponse;
    Task<Response<DefaultInfoResponse>> ServiceInAsync(ServiceCash serviceCash, string tag, CancellationToken cancellationToken = default);
    Task<Response<DefaultInfoResponse>> ServiceOutAsync(ServiceCash serviceCash, string tag, CancellationToken cancellationToken = default);
}

/// <summary>
/// A refused request comes back as a Response with its ResultAction; an HTTP failure (the register
/// refusing the token, or not answering) throws.
/// </summary>
public class VchasnoHttpClient(HttpClient client, IOptions<VchasnoOptions> options) : IVchasnoHttpClient
{
    private async Task<Response<T>> PostAsync<T>(string path, string? tag, CancellationToken cancellationToken, Receipt? receipt = null, ServiceCash? serviceCash = null)
    {
        var o = options.Value;
        using var response = await client.PostAsJsonAsync(path, new VchasnoRequest(o.Token, o.Device, o.Source, tag, receipt, serviceCash), cancellationToken);
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<Response<T>>(cancellationToken))!;
    }

    public Task<Response<DefaultInfoResponse>> GetSettingsAsync(CancellationToken cancellationToken = default) => PostAsync<DefaultInfoResponse>("api/settings", null, cancellationToken);
    public Task<Response<DefaultInfoResponse>> OpenShiftAsync(string tag, CancellationToken cancellationToken = default) => PostAsync<DefaultInfoResponse>("api/shift/open", tag, cancellationToken);
    public Task<Response<ReportResponse>> XReportAsync(string tag, CancellationToken cancellationToken = default) => PostAsync<ReportResponse>("api/reports/x", tag, cancellationToken);
    public Task<Response<ReportResponse>> ZReportAsync(string tag, CancellationToken cancellationToken = default) => PostAsync<ReportResponse>("api/reports/z", tag, cancellationToken);
    public Task<Response<FiscalRegisterStatusResponse>> GetStatusAsync(CancellationToken cancellationToken = default) => PostAsync<FiscalRegisterStatusResponse>("api/status", null, cancellationToken);
    public Task<Response<ReceiptResponse>> SaleAsync(Receipt receipt, string tag, CancellationToken cancellationToken = default) => PostAsync<ReceiptResponse>("api/receipts/sale", tag, cancellationToken, receipt);
    public Task<Response<ReceiptResponse>> ReturnAsync(Receipt receipt, string tag, CancellationToken cancellationToken = default) => PostAsync<ReceiptResponse>("api/receipts/return", tag, cancellationToken, receipt);
    public Task<Response<TResponse>> RepeatAsync<TResponse>(string tag, CancellationToken cancellationToken = default) where TResponse : BaseInfoResponse => PostAsync<TResponse>("api/repeat", tag, cancellationToken);
    public Task<Response<DefaultInfoResponse>> ServiceInAsync(ServiceCash serviceCash, string tag, CancellationToken cancellationToken = default) => PostAsync<DefaultInfoResponse>("api/safe/in", tag, cancellationToken, serviceCash: serviceCash);
    public Task<Response<DefaultInfoResponse>> ServiceOutAsync(ServiceCash serviceCash, string tag, CancellationToken cancellationToken = default) => PostAsync<DefaultInfoResponse>("api/safe/out", tag, cancellationToken, serviceCash: serviceCash);
}

public static class VchasnoDependencyInjectionExtensions
{
    /// <summary>
    /// Registers IVchasnoHttpClient as a typed HttpClient on the register's address, with the options
    /// every request carries; the returned builder's Services is the collection.
    /// </summary>
    public static IHttpClientBuilder AddVchasnoIntegration(this IServiceCollection services, Uri address, Action<VchasnoOptions> configure)
    {
        services.Configure(configure);
        return services.AddHttpClient<IVchasnoHttpClient, VchasnoHttpClient>(client => client.BaseAddress = address);
    }
}
