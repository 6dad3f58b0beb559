/*
 * Runs remote payment jobs for one device. StartAsync opens a SignalR hub connection for the
 * device and registers handlers for the "Start" and "Received" messages. Each "Start" message runs
 * Process, which drives the order service against the device driver, shows progress in a
 * cancellable notification and reports the outcome back with "End". Every hub call is wrapped in a
 * retry-plus-timeout pipeline. The handlers, the Begin callback and Stop all share _hubConnection,
 * and the job status is kept as an int written with Interlocked.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Ralsafen.Payment.Core.Application.Modules.NotificationHub;
using Ralsafen.Payment.Core.Application.Services.Login;
using Ralsafen.Payment.Core.Application.Services.Order;
using Ralsafen.Payment.Core.Application.Services.Receipts;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Ralsafen.Payment.Services;
using Ralsafen.Pay.Properties;
using Ralsafen.Pay.Services.Provider;
using Microsoft.AspNetCore.SignalR.Client;
using Polly;
using Notification.Wpf;
using Notification.Wpf.Classes;

namespace Ralsafen.Pay.Services.HostedServices;
/// <summary>
/// نظارت بر کارها و وظایف مربوط به دستگاه 
/// </summary>
public sealed class PaymentJobProcessors : IDisposable, IAsyncDisposable {

    /// <summary>
    /// وضعیت اتصال به مرکز پیامهای دستگاه 
    /// </summary>
    public HubConnectionState HubConnectionState => _hubConnection?.State ?? HubConnectionState.Disconnected;              
    /// <summary>
    /// Set once in the constructor. Stop and Process still check it for null before using it.
    /// </summary>
    private readonly Device? _device;

    /// <summary>
    /// StartAsync replaces it and Stop clears it. Each handler and callback copies it into a local
    /// with a pattern match, so the null check and the call use the same instance.
    /// </summary>
    private HubConnection? _hubConnection;
    private readonly IPaymentHubFactory _paymentHubFactory;
    private readonly IProviderFactory _providerFactory;
    private readonly IReceiptsService _receiptsService;
    /// <summary>
    /// اعلام یه کاربر
    /// </summary>
    private readonly INotificationManager _notificationManager;
    private readonly string? _currentCashier;
    /// <summary>
    /// Holds a PaymentJobStatus as an int so Interlocked.Exchange can write it, and Status casts it
    /// back. It starts at zero, the enum's default value.
    /// </summary>
    private int _status;
    private readonly INotificationHubProvider _notificationHubProvider;
    public string? CurrentCashier => _currentCashier;
    /// <summary>
    /// گرفتن وضعیت 
    /// </summary>
    public PaymentJobStatus Status => (PaymentJobStatus)(_status);
    /// <summary>
    /// Starts as whether the device has a POS terminal id. Callers may change it, and each Process
    /// call reads the current value into its order options.
    /// </summary>
    public bool UsePosTerminal { get; set; }

    public PaymentJobProcessors(Device device, string currentCashier)
    {
        // All dependencies come from Ioc.Default, so that container must be configured before
        // construction. GetRequiredService throws when a service is not registered.
        _paymentHubFactory = Ioc.Default.GetRequiredService<IPaymentHubFactory>();
        _providerFactory = Ioc.Default.GetRequiredService<IProviderFactory>();
        _receiptsService = Ioc.Default.GetRequiredService<IReceiptsService>();
        _notificationManager = Ioc.Default.GetRequiredService<INotificationManager>();
        _notificationHubProvider = Ioc.Default.GetRequiredService<INotificationHubProvider>();

        _device = device;
        _currentCashier = currentCashier;

        UsePosTerminal = _device.PosTerminalId.HasValue;
    }
    /// <summary>
    /// شروع اجرای کار
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<PaymentJobResult> StartAsync(CancellationToken cancellationToken = default)
    {
        // An existing connection in any state other than Disconnected counts as already started. A
        // repeated call then returns Success without building a second connection or firing
        // another start event.
        if (_hubConnection != null && _hubConnection?.State != HubConnectionState.Disconnected)
            return PaymentJobResult.Success;

        // A leftover disconnected connection is stopped and disposed before a new one is built, so
        // its handlers cannot fire alongside the new connection's.
        if (_hubConnection != null && _hubConnection.State == HubConnectionState.Disconnected)
        {
            await _hubConnection.StopAsync(cancellationToken);
            await _hubConnection.DisposeAsync();
            _hubConnection = null;
        }

        if (_hubConnection != null)
        {
            await _hubConnection.StopAsync(cancellationToken);
            await _hubConnection.DisposeAsync();
        }

        _hubConnection = _paymentHubFactory.Create(_device!);
        // Handlers are registered before StartAsync, so a "Start" or "Received" message pushed by
        // the server as soon as the connection opens has a handler.
        _hubConnection.On<PaymentTask>("Start", Process);
        _hubConnection.On<PaymentTask>("Received", Received);
        // If the hub fails to start, the exception propagates, the status is not set and no start
        // event is fired. The failed connection stays in the field in the Disconnected state, so
        // the next call disposes it at the step above.
        await _hubConnection.StartAsync(cancellationToken);

        Interlocked.Exchange(ref _status, (int)PaymentJobStatus.Running);
        _notificationHubProvider.Fire(_device!.Id, new NotificationEvent(EventTrigger.RemoteCommendStart, EventSeverity.Information));

        return PaymentJobResult.Success;
    }
    /// <summary>
    /// تغییر سوابق بر اساس اطلاعات ارسال شده 
    /// </summary>
    /// <param name="paymentTask"></param>
    /// <returns></returns>
    private async Task Received(PaymentTask paymentTask)
    {
        // A message without a receipt id changes nothing.
        if (paymentTask.ReceiptId != null)
        {
            await _receiptsService.SetStatusAsync(paymentTask.ReceiptId.Value, ReceiptSyncStatus.Received);
        }
    }
    /// <summary>
    /// ارسال اطلاعات جدید دوباره
    /// </summary>
    /// <param name="paymentTask"></param>
    /// <param name="id"></param>
    /// <param name="currentStatus"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task Resend(PaymentTask paymentTask, int id, ReceiptSyncStatus currentStatus, CancellationToken cancellationToken = default)
    {
        // With no connection, nothing is sent and no status is written, and the method returns
        // quietly.
        if (_hubConnection is { } hubConnection)
        {
            // Retry is added before timeout, so the ten-second timeout applies to each attempt.
            // The retry strategy, with its default options, repeats attempts that throw or time
            // out.
            ResiliencePipeline resiliencePipeline = new ResiliencePipelineBuilder()
            .AddRetry(new Polly.Retry.RetryStrategyOptions())
            .AddTimeout(TimeSpan.FromSeconds(10))
            .Build();

            // The retry wraps both the "End" call and the status write, so a failure in the status
            // write repeats the "End" call as well; the server may receive "End" more than once
            // for one task. The caller's token ends the retries.
            await resiliencePipeline!.ExecuteAsync(async (cts) =>
            {
                await hubConnection.InvokeAsync("End", paymentTask, cts);
                // ReceiptSyncStatus is tested as flags: the status is written only when the
                // PrintReceipt bit is not already set in currentStatus.
                if (!currentStatus.HasFlag(ReceiptSyncStatus.PrintReceipt))
                {
                    await _receiptsService.SetStatusAsync(id, ReceiptSyncStatus.PrintReceipt);
                }
            }, cancellationToken);
        }
    }
    /// <summary>
    /// توقف اجرای کارها 
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<PaymentJobResult> Stop(CancellationToken cancellationToken = default)
    {
        //همه یه عنوان متوقف شده عمل انجام میشود 
        if (_device == null && _hubConnection == null)
        {
            // This early path writes the enum's default value, zero. The full path below writes
            // PaymentJobStatus.Stop instead.
            Interlocked.Exchange(ref _status, (int)default(PaymentJobStatus));
            return PaymentJobResult.Success;
        }
        if (_hubConnection != null)
        {
            await _hubConnection.StopAsync(cancellationToken);
            await _hubConnection.DisposeAsync();
            _hubConnection = null;
        }

        if (_device != null)
        {
            // This runs after the connection is closed, so no new Start message can reach Process
            // and ask the provider factory for this device's driver again.
            _providerFactory.Remove(_device);
        }

        Interlocked.Exchange(ref _status, (int)PaymentJobStatus.Stop);
        if (_device != null)
        {
            _notificationHubProvider.Fire(_device.Id, new NotificationEvent(EventTrigger.RemoteCommendStop, EventSeverity.Information));
        }
        return PaymentJobResult.Success;
    }
    /// <summary>
    /// عملیاتی که برای مواقع خطا لازم است
    /// </summary>
    /// <param name="paymentTask"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task OnErrorAsync(PaymentTask paymentTask, CancellationToken cancellationToken = default)
    {
        if (_hubConnection is { } hubConnection)
        {
            ResiliencePipeline resiliencePipeline = new ResiliencePipelineBuilder()
            .AddRetry(new Polly.Retry.RetryStrategyOptions())
            .AddTimeout(TimeSpan.FromSeconds(10))
            .Build();

            await resiliencePipeline.ExecuteAsync(async (cts) =>
            {
                // The with-expression sends a non-destructive copy marked Error. The receipt id
                // checked next is read from the original task.
                await hubConnection.InvokeAsync("End", paymentTask with
                {
                    Status = PaymentTaskStatus.Error
                }, cts);
                if (paymentTask.ReceiptId.HasValue)
                {
                    await _receiptsService.SetStatusAsync(paymentTask.ReceiptId.Value, ReceiptSyncStatus.PrintReceipt);
                }
            }, cancellationToken);
        }
    }
    /// <summary>
    /// عملیاتی که در پایان نیاز است انجام شود
    /// </summary>
    /// <param name="result"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task OnEndAsync(OrderResult result, CancellationToken cancellationToken = default)
    {
        if (_hubConnection is { } hubConnection)
        {
            ResiliencePipeline resiliencePipeline = new ResiliencePipelineBuilder()
            .AddRetry(new Polly.Retry.RetryStrategyOptions())
            .AddTimeout(TimeSpan.FromSeconds(10))
            .Build();

            await resiliencePipeline.ExecuteAsync(async cts =>
            {
                // This sends the task as returned by the order service, not the one first received
                // from the hub.
                await hubConnection.InvokeAsync("End", result.Task, cts);
                await _receiptsService.SetStatusAsync(result.Receipt, ReceiptSyncStatus.PrintReceipt, null, cancellationToken);
            }, cancellationToken);
        }
    }

    /// <summary>
    /// Handler for the hub's Start message; it processes one payment task at a time per message. A
    /// missing device reports the task as Error at once, without showing a notice.
    /// </summary>
    private async Task Process(PaymentTask paymentTask)
    {
        if (_device is null)
        {
            await OnErrorAsync(paymentTask);
            return;
        }
        using NotifierProgress<(double? Value, string Text, string Detail, bool? IsErrorState)> progressBar = _notificationManager.ShowProgressBar(
            title: Strings.NewReceiptIsPrinting,
            showClose: true,
            showBadge: true,
            customBadgeContent: "",
            systemBackdrop: false,
            priority: 1,
            text: Strings.Processing,
            isIndeterminate: false,
            canCancel: true,
            logo: null,
            foreground: null,
            background: null,
            customContent: null,
            titleSettings: null,
            textSettings: null,
            focus: true
        );
        try
        {
            // The order service is resolved afresh for each task rather than held in a field.
            IOrderService orderService = Ioc.Default.GetRequiredService<IOrderService>();
            var driver = await _providerFactory.GetAndStartDriver(_device!);
            // The order service invokes Started and Begin while it executes. The progress bar's
            // cancel token is passed in, so closing the notice can cancel the order.
            OrderResult orderResult = await orderService.ExecuteAsync(driver, paymentTask, new OrderOptions()
            {
                Cashier = _currentCashier,
                UsePosTerminal = UsePosTerminal,
                Begin = async (task, cancellationToken) =>
                {
                    // Begin sends the booking id under the same retry and per-attempt timeout,
                    // then waits one second before moving the bar to 50. With no connection, the
                    // bar is not advanced.
                    if (_hubConnection is { } hubConnection)
                    {
                        ResiliencePipeline resiliencePipeline = new ResiliencePipelineBuilder()
                        .AddRetry(new Polly.Retry.RetryStrategyOptions())
                        .AddTimeout(TimeSpan.FromSeconds(10))
                        .Build();

                        await resiliencePipeline.ExecuteAsync(async cts =>
                        {
                            await hubConnection.InvokeAsync("Begin", task.Receipt.BookingId!, cts);
                        }, cancellationToken);
                        // This delay honours the order's token, so a cancellation here ends Begin
                        // with OperationCanceledException.
                        await Task.Delay(1000, cancellationToken);
                        progressBar.Report((50, Strings.Processing, null, true));
                    }
                },
                Started = (task, cancellationToken) =>
                {
                    progressBar.Report((10, Strings.InProgress, null, true));
                    return Task.CompletedTask;
                }

            }, progressBar.Cancel);
            // From here on paymentTask refers to the result's task. If OnEndAsync fails after its
            // retries, the general catch reports this updated task with Error status.
            paymentTask = orderResult!.Task;
            await OnEndAsync(orderResult);
            DriverResult? driverResult = orderResult.DriverResult?.Result;
            // A driver result whose Success is neither true nor false, or a missing driver result,
            // falls to the last branch and is shown as an invalid device result.
            if (driverResult != null && driverResult.Success == true)
            {
                progressBar.Report((100, Strings.PrintingCompleted, Strings.Success, false));
            }
            else if (driverResult != null && driverResult.Success == false)
            {
                progressBar.Report((100, driverResult.ToString()!, Strings.ErrorPrinting, true));
                // On a failed print the notice stays open for thirty seconds so the cashier can
                // read it; closing it with cancel ends the wait early, and the resulting
                // cancellation is caught below without reporting the task again.
                await Task.Delay(TimeSpan.FromSeconds(30), progressBar.Cancel);
            }
            else
            {
                progressBar.Report((100, Strings.InvalidResultFromDevice, Strings.UnknownError, true));
                await Task.Delay(TimeSpan.FromSeconds(30), progressBar.Cancel);
            }
        }
        catch (OrderException e)
        {
            // The exception carries the task as the order service last held it, and that task is
            // what is reported as Error.
            await OnErrorAsync(e.PaymentTask);
            // Cancellation is recognised through the inner exception: for example, a closed notice
            // during execution surfaces as an OrderException wrapping OperationCanceledException
            // and is shown as cancelled.
            if (e.InnerException is not OperationCanceledException)
            {
                progressBar.Report((100, e.GetBaseException().Message, Strings.Error, false));
            }
            else
            {
                progressBar.Report((100, Strings.ErrorPrinting, Strings.Canceled, false));
            }
        }
        catch (OperationCanceledException)
        {
            // The cashier closed the notice during the wait; the result was already reported.
        }
        catch (Exception e)
        {
            // For any other failure, the current task is reported as Error before the message is
            // shown.
            await OnErrorAsync(paymentTask);
            progressBar.Report((100, e.GetBaseException().Message, Strings.Error, false));
        }
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
        Interlocked.Exchange(ref _status, (int)PaymentJobStatus.Stop);
        // This blocks the caller until the asynchronous dispose completes. Unlike Stop, it neither
        // removes the driver nor fires a stop event, and the field keeps its reference.
        _hubConnection?.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    public async ValueTask DisposeAsync()
    {
        Interlocked.Exchange(ref _status, (int)PaymentJobStatus.Stop);
        // The pattern match also rejects null, so with no connection only the status changes.
        if (_hubConnection is IAsyncDisposable d)
        {
            await d.DisposeAsync();
        }
    }
}
