/*
 * Declares the asynchronous operations a client offers against the service: login, account and
 * shift queries, opening a shift, X and Z reports, and sale and return transactions. Every method
 * returns a Task of DalsanorOperationResult wrapping a typed response, and every one accepts an
 * optional CancellationToken.
 */
using Ralsafen.Dalsanor.Models.Requests;
using Ralsafen.Dalsanor.Models.Responses;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.Dalsanor
{
    public interface IDalsanorHttpClient
    {
        /// <summary>
        /// Each call takes the token from LoginAsync; results come wrapped in
        /// DalsanorOperationResult.
        /// </summary>
        Task<DalsanorOperationResult<DalsanorAccountInfoResponse>> AccountInfoAsync(DalsanorAccessToken token, CancellationToken cancellationToken = default);


        /// <summary>
        /// This is the only member that takes credentials instead of a token, so it starts any call
        /// sequence; its response type carries an access_token field.
        /// </summary>
        Task<DalsanorOperationResult<DalsanorLoginResponse>> LoginAsync(string userName, string password, CancellationToken cancellationToken = default);

        Task<DalsanorOperationResult<BaseDalsanorResponse>> OpenShiftAsync(DalsanorAccessToken token, CancellationToken cancellationToken = default);

        /// <summary>
        /// Return and sale share one signature and result type; operationId is null when it is
        /// omitted.
        /// </summary>
        Task<DalsanorOperationResult<TransactionResponse>> ReturnAsync(DalsanorReceipt receipt, DalsanorAccessToken token, string operationId = null, CancellationToken cancellationToken = default);

        Task<DalsanorOperationResult<TransactionResponse>> SaleAsync(DalsanorReceipt receipt, DalsanorAccessToken token, string operationId = null, CancellationToken cancellationToken = default);

        Task<DalsanorOperationResult<DalsanorShiftInfoResponse>> ShiftStatusAsync(DalsanorAccessToken token, CancellationToken cancellationToken = default);




        /// <summary>
        /// The X and Z report calls, like OpenShiftAsync, return only the base code and message.
        /// </summary>
        Task<DalsanorOperationResult<BaseDalsanorResponse>> XReportShiftAsync(DalsanorAccessToken token, CancellationToken cancellationToken = default);

        Task<DalsanorOperationResult<BaseDalsanorResponse>> ZReportShiftAsync(DalsanorAccessToken token, CancellationToken cancellationToken = default);



    }
}
