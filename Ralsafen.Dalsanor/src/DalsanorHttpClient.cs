/*
 * Wraps one HTTP endpoint, the relative path "v2", in typed async methods. Each method builds a
 * request-data object, passes it through DalsanorRequest.Create, and posts it as JSON using type
 * info from DalsanorJsonContext. It then turns the reply into a DalsanorOperationResult.
 * LoginAsync is the only method that sends a user name and password; every other method sends the
 * Token string of a DalsanorAccessToken. The methods share only the injected HttpClient and keep
 * no state between calls.
 */
using System.Net.Http.Json;

using Ralsafen.Dalsanor.Models;
using Ralsafen.Dalsanor.Models.Requests;
using Ralsafen.Dalsanor.Models.Responses;

namespace Ralsafen.Dalsanor;

/// <summary>
/// Holds nothing but the HttpClient and never disposes it, so the caller owns the client's lifetime
/// and must give it a BaseAddress against which "v2" is resolved.
/// </summary>
public class DalsanorHttpClient : IDalsanorHttpClient
{
    private readonly HttpClient _client;

    public DalsanorHttpClient(HttpClient client) => _client = client;

    /// <summary>
    /// A non-2xx reply yields Failed with that status code and the body is never read. A 2xx body
    /// is deserialized: a JSON null body gives null Data, and a malformed body throws from
    /// ReadFromJsonAsync.
    /// </summary>
    public async Task<DalsanorOperationResult<DalsanorLoginResponse>> LoginAsync(
        string userName
        , string password
        , CancellationToken cancellationToken = default)
    {
        var requestData = new LoginRequestData(userName, password);
        var req = DalsanorRequest.Create(requestData);

        // The response is disposed when the method ends, which is after the body has been read in
        // the return expression below.
        using var response = await _client.PostAsJsonAsync("v2", req, DalsanorJsonContext.Default.DalsanorRequestLoginRequestData, cancellationToken).ConfigureAwait(false);

        // The status code is cast to int so callers can test it with IsSuccess; for example 401
        // gives Failed(401) with null Data, while 200 gives Success(body, 200).
        return !response.IsSuccessStatusCode
            ? DalsanorOperationResult<DalsanorLoginResponse>.Failed((int)response.StatusCode)
            : DalsanorOperationResult<DalsanorLoginResponse>.Success(await response.Content.ReadFromJsonAsync(DalsanorJsonContext.Default.DalsanorLoginResponse), (int)response.StatusCode);
    }

    /// <summary>
    /// Sends an AuthorizedRequestData holding the token and the check type GetInfo, and reads a 2xx
    /// reply as DalsanorAccountInfoResponse.
    /// </summary>
    public async Task<DalsanorOperationResult<DalsanorAccountInfoResponse>> AccountInfoAsync(DalsanorAccessToken token, CancellationToken cancellationToken = default)
    {
        var requestData = new AuthorizedRequestData(token.Token, DalsanorChecktype.GetInfo);
        var req = DalsanorRequest.Create(requestData);
        using var response = await _client.PostAsJsonAsync("v2", req, DalsanorJsonContext.Default.DalsanorRequestAuthorizedRequestData, cancellationToken).ConfigureAwait(false);

        return !response.IsSuccessStatusCode
            ? DalsanorOperationResult<DalsanorAccountInfoResponse>.Failed((int)response.StatusCode)
            : DalsanorOperationResult<DalsanorAccountInfoResponse>.Success(await response.Content.ReadFromJsonAsync(DalsanorJsonContext.Default.DalsanorAccountInfoResponse), (int)response.StatusCode);
    }
    /// <summary>
    /// Sends check type ShiftStatus; among the shift calls, only this one reads a typed
    /// DalsanorShiftInfoResponse, while the open and report calls read BaseDalsanorResponse.
    /// </summary>
    public async Task<DalsanorOperationResult<DalsanorShiftInfoResponse>> ShiftStatusAsync(DalsanorAccessToken token, CancellationToken cancellationToken = default)
    {
        var requestData = new AuthorizedRequestData(token.Token, DalsanorChecktype.ShiftStatus);
        var req = DalsanorRequest.Create(requestData);
        using var response = await _client.PostAsJsonAsync("v2", req, DalsanorJsonContext.Default.DalsanorRequestAuthorizedRequestData, cancellationToken).ConfigureAwait(false);

        return !response.IsSuccessStatusCode
            ? DalsanorOperationResult<DalsanorShiftInfoResponse>.Failed((int)response.StatusCode)
            : DalsanorOperationResult<DalsanorShiftInfoResponse>.Success(await response.Content.ReadFromJsonAsync(DalsanorJsonContext.Default.DalsanorShiftInfoResponse), (int)response.StatusCode);
    }
    /// <summary>
    /// Sends check type OpenShift; the reply is read as BaseDalsanorResponse, so only that type's
    /// members are available to the caller.
    /// </summary>
    public async Task<DalsanorOperationResult<BaseDalsanorResponse>> OpenShiftAsync(DalsanorAccessToken token, CancellationToken cancellationToken = default)
    {
        var requestData = new AuthorizedRequestData(token.Token, DalsanorChecktype.OpenShift);
        var req = DalsanorRequest.Create(requestData);
        using var response = await _client.PostAsJsonAsync("v2", req, DalsanorJsonContext.Default.DalsanorRequestAuthorizedRequestData, cancellationToken).ConfigureAwait(false);

        return !response.IsSuccessStatusCode
            ? DalsanorOperationResult<BaseDalsanorResponse>.Failed((int)response.StatusCode)
            : DalsanorOperationResult<BaseDalsanorResponse>.Success(await response.Content.ReadFromJsonAsync(DalsanorJsonContext.Default.BaseDalsanorResponse), (int)response.StatusCode);
    }
    /// <summary>
    /// Differs from ZReportShiftAsync only in the check type sent, XReport instead of ZReport.
    /// </summary>
    public async Task<DalsanorOperationResult<BaseDalsanorResponse>> XReportShiftAsync(DalsanorAccessToken token, CancellationToken cancellationToken = default)
    {
        var requestData = new AuthorizedRequestData(token.Token, DalsanorChecktype.XReport);
        var req = DalsanorRequest.Create(requestData);
        using var response = await _client.PostAsJsonAsync("v2", req, DalsanorJsonContext.Default.DalsanorRequestAuthorizedRequestData, cancellationToken).ConfigureAwait(false);

        return !response.IsSuccessStatusCode
            ? DalsanorOperationResult<BaseDalsanorResponse>.Failed((int)response.StatusCode)
            : DalsanorOperationResult<BaseDalsanorResponse>.Success(await response.Content.ReadFromJsonAsync(DalsanorJsonContext.Default.BaseDalsanorResponse), (int)response.StatusCode);
    }

    public async Task<DalsanorOperationResult<BaseDalsanorResponse>> ZReportShiftAsync(DalsanorAccessToken token, CancellationToken cancellationToken = default)
    {
        var requestData = new AuthorizedRequestData(token.Token, DalsanorChecktype.ZReport);
        var req = DalsanorRequest.Create(requestData);
        using var response = await _client.PostAsJsonAsync("v2", req, DalsanorJsonContext.Default.DalsanorRequestAuthorizedRequestData, cancellationToken).ConfigureAwait(false);

        return !response.IsSuccessStatusCode
            ? DalsanorOperationResult<BaseDalsanorResponse>.Failed((int)response.StatusCode)
            : DalsanorOperationResult<BaseDalsanorResponse>.Success(await response.Content.ReadFromJsonAsync(DalsanorJsonContext.Default.BaseDalsanorResponse), (int)response.StatusCode);
    }

    /// <summary>
    /// Nests the receipt as Data in DalsanorReceiptParameters with DocumentType.Sale, inside
    /// TokenData, and sends check type Sale; operationId, null by default, is passed through as
    /// IntRef.
    /// </summary>
    public async Task<DalsanorOperationResult<TransactionResponse>> SaleAsync(DalsanorReceipt receipt, DalsanorAccessToken token, string? operationId = default, CancellationToken cancellationToken = default)
    {
        var requestData = new TransactionRequestData(token.Token, DalsanorChecktype.Sale)
        {
            IntRef = operationId,
            TokenData = new DalsanorReceiptData
            {
                Parameters = new DalsanorReceiptParameters(DocumentType.Sale)
                {
                    Data = receipt
                }
            }
        };
        // This body is serialized with its own type info, DalsanorRequestTransactionRequestData,
        // because it carries receipt data that the token-only requests lack.
        var req = DalsanorRequest.Create(requestData);
        using var response = await _client.PostAsJsonAsync("v2", req, DalsanorJsonContext.Default.DalsanorRequestTransactionRequestData, cancellationToken).ConfigureAwait(false);
        return !response.IsSuccessStatusCode
            ? DalsanorOperationResult<TransactionResponse>.Failed((int)response.StatusCode)
            : DalsanorOperationResult<TransactionResponse>.Success(await response.Content.ReadFromJsonAsync(DalsanorJsonContext.Default.TransactionResponse), (int)response.StatusCode);
    }
    /// <summary>
    /// Mirrors SaleAsync except for two values, check type Return and document type MoneyBack; the
    /// receipt, token and operationId are placed the same way.
    /// </summary>
    public async Task<DalsanorOperationResult<TransactionResponse>> ReturnAsync(DalsanorReceipt receipt, DalsanorAccessToken token, string? operationId = default, CancellationToken cancellationToken = default)
    {
        var requestData = new TransactionRequestData(token.Token, DalsanorChecktype.Return)
        {
            IntRef = operationId,
            TokenData = new DalsanorReceiptData
            {
                Parameters = new DalsanorReceiptParameters(DocumentType.MoneyBack)
                {
                    Data = receipt
                }
            }
        };
        var req = DalsanorRequest.Create(requestData);
        using var response = await _client.PostAsJsonAsync("v2", req, DalsanorJsonContext.Default.DalsanorRequestTransactionRequestData, cancellationToken).ConfigureAwait(false);
        // A 2xx reply is read as TransactionResponse, as in SaleAsync; a failed status leaves Data
        // null.
        return !response.IsSuccessStatusCode
            ? DalsanorOperationResult<TransactionResponse>.Failed((int)response.StatusCode)
            : DalsanorOperationResult<TransactionResponse>.Success(await response.Content.ReadFromJsonAsync(DalsanorJsonContext.Default.TransactionResponse), (int)response.StatusCode);
    }
}
