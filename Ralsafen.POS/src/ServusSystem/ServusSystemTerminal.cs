/*
 * Adapts the AxECRClass2017 card-terminal library to ITerminal. The constructor picks TCP or
 * serial transport from whichever of ipAddress or comPort is non-empty. Each operation that talks
 * to the device takes one shared semaphore, opens the library, makes a single call and closes it
 * again. Sales, refunds and cancels pass a delegate to ExecuteAsync, which waits for the library's
 * ProcessingNewTrx event and builds a TerminalResponse from the library's LastTrx properties.
 * StartAsync sets the purchase timeout, and VerifyAsync reuses GetTerminalIdAsync as a connection
 * check.
 */
using AXECR2017Lib;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.POS.ServusSystem
{
    public class ServusSystemTerminal : ITerminal, ITerminalStaticFactory
    {
        /// <summary>
        /// Set to true and never changed, so CheckDeviceAsync reports true without contacting the
        /// device.
        /// </summary>
        public bool IsConnected { get; } = true;

        private readonly AxECRClass2017 _lib;
        /// <summary>
        /// Stays 0 when TCP is chosen, yet it is still passed to every PosOpen call.
        /// </summary>
        private readonly int _comPortId;

        private readonly ILogger<ServusSystemTerminal> _logger;

        /// <summary>
        /// A non-empty ipAddress wins over comPort; if both are empty, no transport is set and only
        /// the currency code is applied.
        /// </summary>
        public ServusSystemTerminal(Guid id, ILogger<ServusSystemTerminal> logger, string? ipAddress = null, int? port = null, string? comPort = null)
        {
            Id = id;
            _lib = new AxECRClass2017Class();
            if (!string.IsNullOrEmpty(ipAddress))
            {
                _lib.TransportType = 2; //TCP/IP
                _lib.PosIP = ipAddress;
                _lib.PosPort = (ushort)(port ?? 2000);
            }
            else if (!string.IsNullOrEmpty(comPort))
            {
                _lib.TransportType = 0; //Serial
                // Example: "com3" becomes "COM3", then "3", then 3; a name that leaves non-digits
                // after removing "COM" makes int.Parse throw here.
                _comPortId = int.Parse(comPort.ToUpper().Replace("COM", ""));
            }
            _lib.CurrencyCode = 980;
            _logger = logger;
        }

        public bool CanForceCancel { get; }

        public TerminalState State { get; }

        public Guid Id { get; }
        /// <summary>
        /// Allows one holder at a time, so only one open, call and close cycle runs against the
        /// library at once.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        public async Task<TerminalResponse> CancelAsync(CancelOperation command, CancellationToken cancellationToken = default)
        {
            // The cheque number must parse as an int; a FormatException is thrown inside
            // ExecuteAsync after the port is opened, and its finally block still detaches, closes
            // and releases.
            return await ExecuteAsync((AxECRClass2017 lib) => lib.PosVoidInterrupt(int.Parse(command.ChequeNumber)), cancellationToken);
        }

        public async Task<TerminalResponse> CancelAsync(CancelOperationWithinDay command, CancellationToken cancellationToken = default)
        {
            return await ExecuteAsync(lib => lib.PosVoidInterrupt(int.Parse(command.ChequeNumber)), cancellationToken);
        }

        public Task<bool> CloseDayAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            try
            {
                // The semaphore is disposed before the library is closed, and any exception from
                // these steps is swallowed so that Dispose does not throw.
                _semaphoreSlim.Dispose();
                _lib.PosClose();
                GC.SuppressFinalize(this);
            }
            catch
            {
            }
        }

        public ValueTask DisposeAsync()
        {
            Dispose();
            return ValueTask.CompletedTask;
        }

        public async ValueTask<TerminalResponse> ForceCancelAsync(string sessionNumber, CancellationToken cancellationToken = default)
        {
            return await ExecuteAsync(lib => lib.PosVoidInterrupt(int.Parse(sessionNumber)), cancellationToken);
        }

        public async Task<string> GetTerminalIdAsync(CancellationToken cancellationToken = default)
        {
            await _semaphoreSlim.WaitAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            try
            {
                // The library is opened only to test the connection; an empty result signals
                // failure, which VerifyAsync relies on.
                var isSuccess = _lib.PosOpen(_comPortId) == 0;
                if (!isSuccess)
                {
                    return "";
                }

                return $"ssisn: {_lib.PosIP}.{_lib.PosPort}.{_comPortId}";
            }
            finally
            {
                // Runs on both paths, including after a failed open.
                _lib.PosClose();
                _semaphoreSlim.Release();
            }
        }

        public async Task<TerminalResponse> RefundAsync(RefundCommand command, CancellationToken cancellationToken = default)
        {
            return await ExecuteAsync(lib =>
            {
                // The RRN is set before the purchase call is reused with the amount negated; for
                // example, 150.25 is sent as -150.25.
                lib.RRN = ulong.Parse(command.Rrn);
                return lib.PosPurchaseInterrupt((double)command.Amount * -1, 0);
            }, cancellationToken);
        }

        public async Task<TerminalResponse> SaleAsync(SaleCommand command, CancellationToken cancellationToken = default)
        {
            return await ExecuteAsync(lib => lib.PosPurchaseInterrupt((double)command.Amount, 0), cancellationToken);
        }

        /// <summary>
        /// The steps are: take the semaphore, open, attach a one-off event handler, run func, then
        /// either return a failure for a nonzero code or await the event. The finally block undoes
        /// these steps in reverse, including when opening throws or func throws.
        /// </summary>
        private async Task<TerminalResponse> ExecuteAsync(Func<AxECRClass2017, uint> func, CancellationToken cancellationToken = default)
        {
            await _semaphoreSlim.WaitAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            ProcessingNewTrxEventHandler? handler = null;
            try
            {
                if (_lib.PosOpen(_comPortId) != 0)
                {
                    throw new Exception("was not opened");
                }

                // Bridges the library's event to an awaitable result.
                var tcs = new TaskCompletionSource<TerminalResponse>();

                // The handler is attached for this call only and removed again in finally.
                _lib.ProcessingNewTrx += handler = auth_code =>
                {
                    _logger.LogDebug("ProcessingNewTrx: authCode:{AuthCode}", auth_code);
                    // TrySetResult keeps the first event's result; later events in the same call
                    // are ignored.
                    tcs.TrySetResult(CreateResult(_lib, auth_code));
                };

                var res = func(_lib);

                // A nonzero return code ends the call with a failure response, without waiting for
                // the event.
                if (res != 0)
                {
                    return new TerminalResponse { IsSuccess = false, ErrorMessage = "была ошибка" };
                }
                // Completes when ProcessingNewTrx fires, or ends when the token is cancelled.
                return await tcs.Task.WaitAsync(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                // The handler is detached before the library is closed, so it cannot be left
                // attached when the next call's handler is added.
                _lib.ProcessingNewTrx -= handler;
                _lib.PosClose();
                _semaphoreSlim.Release();
            }
        }

        private async ValueTask SetTimeout(CancellationToken cancellationToken = default)
        {
            await _semaphoreSlim.WaitAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            try
            {
                var isSuccess = _lib.PosOpen(_comPortId) == 0;
                if (isSuccess)
                {
                    // Applied only when the open succeeded; a failed open is ignored, and
                    // StartAsync still completes normally.
                    _lib.SetPurchTimeout(40);
                }
            }
            finally
            {
                _lib.PosClose();
                _semaphoreSlim.Release();
            }
        }

        public async ValueTask StartAsync(CancellationToken cancellationToken = default)
        {
            await SetTimeout(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Success depends only on the auth_code passed by the event, where 0 means success; the
        /// LastTrx fields are copied either way. SessionNumber and CheckNumber both come from the
        /// invoice number, which the cancel methods later parse back as an int.
        /// </summary>
        private static TerminalResponse CreateResult(AxECRClass2017 lib, uint auth_code)
        {
            return new TerminalResponse
            {
                At = DateTime.Now,
                AuthCode = lib.LastTrxApprovalCode,
                CurrencyNumber = 980,
                Rrn = lib.LastTrxRRN,
                MerchId = lib.LastTrxMerchantId,
                TerminalId = lib.LastTrxTerminalID,
                CardName = lib.LastTrxCardName,
                BankName = lib.LastTrxNameBank,
                CardNumber = lib.LastTrxPAN,
                SessionNumber = lib.LastTrxInvoceNumber.ToString(),
                CheckNumber = lib.LastTrxInvoceNumber.ToString(),
                PaymentSystem = lib.LastTrxIssuerName,
                SignatureRequired = false,
                TransactionFee = 0m,
                ErrorMessage = auth_code == 0 ? null : "Произошла ошибка обработки операции. Выполните отмену",
                IsSuccess = auth_code == 0
            };
        }

        public async Task<bool> VerifyAsync(CancellationToken cancellationToken = default)
        {
            var lastId = await GetTerminalIdAsync(cancellationToken).ConfigureAwait(false);
            // Returns true only when GetTerminalIdAsync managed to open the library.
            return !string.IsNullOrEmpty(lastId);
        }

        public static ITerminal CreateTcp(Guid id, string ipAddres, int port, ILoggerFactory loggerFactory)
        {
            return new ServusSystemTerminal(id, loggerFactory.CreateLogger<ServusSystemTerminal>(), ipAddres, port);
        }

        public static ITerminal CreateSerial(Guid id, string comPortName, int baudRate, ILoggerFactory loggerFactory)
        {
            return new ServusSystemTerminal(id, loggerFactory.CreateLogger<ServusSystemTerminal>(), comPort: comPortName);
        }

        public ValueTask<bool> CheckDeviceAsync(CancellationToken cancellationToken = default)
        {
            return ValueTask.FromResult(IsConnected);
        }
    }
}
