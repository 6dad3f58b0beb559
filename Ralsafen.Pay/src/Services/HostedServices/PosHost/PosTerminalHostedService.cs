/*
 * Runs the POS terminal host as a hosted service. It waits for a signed-in user, then opens a
 * SignalR connection from the hub factory. It answers the server's "Invoke", "HostInformation" and
 * "CancelOperation" calls by driving terminals through the command service. Each charge runs
 * through the operation broker under its booking id, so server requests, reconnects, configuration
 * changes and stopping can cancel it. After start, a monitor loop checks each registered provider
 * about every ten seconds, drops failing ones and re-sends the terminal list through SyncHost. The
 * hub callbacks, the application-context handlers and the monitor all share _hub and _currentHost.
 */
using Ralsafen.Payment.Core.Application;
using Ralsafen.Payment.Core.Application.Context;
using Ralsafen.Payment.Core.Application.Modules.PosTerminalHost;
using Ralsafen.Payment.Core.Application.PosProviders;
using Ralsafen.Payment.Core.Application.Queries.Devices;
using Ralsafen.Payment.Core.Application.Services.Login;
using Ralsafen.Payment.Data.Models;
using Ralsafen.Pay.Properties;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Ralsafen.Pay.Services.HostedServices.PosHost
{
  public partial class PosTerminalHostedService : IHostedService, IAsyncDisposable
  {
    private readonly ApplicationContext _applicationContext;
    private readonly IPaymentHubFactory _paymentHubFactory;
    private readonly IPosTerminalHostService _posTerminalHostService;
    private readonly IDevicesQueryService _devicesQueryService;
    private readonly IPosTerminalCommands _posTerminalCommands;
    private readonly ILogger<PosTerminalHostedService> _logger;
    private readonly PosTerminalOperationBroker _posTerminalOperationBroker;
    /// <summary>
    /// Created on first use, so no notification manager exists until the first message is shown.
    /// </summary>
    private readonly Lazy<Notification.Wpf.INotificationManager> _notificationManager = new(
        () => new Notification.Wpf.NotificationManager(null)
    );
    private readonly IPosProviderAccessor _accessor;
    /// <summary>
    /// Starts unset; StartAsync blocks on it until OnUserChanged sees a user with an access token.
    /// </summary>
    private readonly ManualResetEventSlim _manualResetEventSlim = new(false);
    private int CountOfPosTerminals = 0;

    public PosTerminalHostedService(ApplicationContext applicationContext, IPaymentHubFactory paymentHubFactory, IPosTerminalHostService posTerminalHostService,
        IDevicesQueryService devicesQueryService,
        IPosTerminalCommands posTerminalCommands, PosTerminalOperationBroker posTerminalOperationBroker, ILogger<PosTerminalHostedService> logger,
        IPosProviderAccessor accessor)
    {
      _applicationContext = applicationContext;
      _paymentHubFactory = paymentHubFactory;
      _posTerminalHostService = posTerminalHostService;
      _devicesQueryService = devicesQueryService;
      _posTerminalCommands = posTerminalCommands;
      _posTerminalOperationBroker = posTerminalOperationBroker;
      _logger = logger;
      _accessor = accessor;
    }

    /// <summary>
    /// True only when a current user exists and its access token is non-empty.
    /// </summary>
    private bool IsAuthorized => !String.IsNullOrEmpty(_applicationContext.User?.AccessToken);
    /// <summary>
    /// Replaced by every InitializeAsync call; null until the first start.
    /// </summary>
    private HubConnection? _hub;
    /// <summary>
    /// The last host the server accepted through SyncHost. It is cleared when the hub is not
    /// connected, and the monitor reads it to name lost terminals.
    /// </summary>
    private PosTerminalHost? _currentHost;
    private Task? _monitor;
    /// <summary>
    /// Linked to the token passed to StartAsync, and cancelled in StopAsync to end the monitor
    /// loop.
    /// </summary>
    private CancellationTokenSource? _stoppingCts;

    /// <summary>
    /// The logging source generator fills in the partial methods below from these attributes;
    /// SkipEnabledCheck leaves out the IsEnabled test.
    /// </summary>
    [LoggerMessage(EventId = 1, EventName = "PosTerminalHostedServiceError", Level = LogLevel.Error, SkipEnabledCheck = true,
        Message = "Error while processing new pos transaction for device {DeviceId} and booking {BookingId}")]
    private partial void LogError(Exception ex, Guid deviceId, int bookingId);

    [LoggerMessage(EventId = 2, EventName = "PosTerminalHostedConnectionError", Level = LogLevel.Error, SkipEnabledCheck = true,
       Message = "Error while connecting to host")]
    private partial void LogError(Exception ex);
    [LoggerMessage(EventId = 3, EventName = "PosDeviceNotFound", Level = LogLevel.Warning, SkipEnabledCheck = true,
        Message = "Device with id {DeviceId} not found while processing booking {BookingId}")]
    private partial void LogDeviceNotFound(Guid deviceId, int bookingId);
    [LoggerMessage(EventId = 4, EventName = "PosThereIsNoCardValue", Level = LogLevel.Debug, SkipEnabledCheck = true,
       Message = "Device with id {DeviceId} can not process void receipt for {BookingId}")]
    private partial void LogThereIsNoCardValue(Guid deviceId, int bookingId);
    [LoggerMessage(EventId = 5, Level = LogLevel.Warning, SkipEnabledCheck = true, Message = "Reconnecting to gambit")]
    private partial void LogReconnecting();

    [LoggerMessage(EventId = 6, Level = LogLevel.Information, SkipEnabledCheck = true, Message = "Reconnected to gambit")]
    private partial void LogReconnected();

    [LoggerMessage(EventId = 7, Level = LogLevel.Warning, SkipEnabledCheck = true, Message = "Hub has been stopped")]
    private partial void LogStopWebSocket();

    [LoggerMessage(EventId = 8, Level = LogLevel.Error, SkipEnabledCheck = true, Message = "Reversal of the charge on device {DeviceId} for booking {BookingId} failed: {Error}")]
    private partial void LogReversalFailed(Guid deviceId, int bookingId, string? error);

    /// <summary>
    /// Handles the server's "Invoke" call for one device. It admits the operation through the
    /// broker, loads the device, charges the receipt's card amount and returns the terminal result
    /// with the device id. It returns null when the device is missing, when there is no positive
    /// card amount, or when a charge had to be reversed because the server link was gone.
    /// </summary>
    private async Task<PosTransactionResult?> Invoke(Guid deviceId, PaymentTask task)
    {
      var broker = await _posTerminalOperationBroker.Begin(task.Receipt.BookingId);
      // When the broker refuses, a failed transaction with a fixed message is returned without
      // touching the device; Finish is not reached because the try block never starts.
      if (!broker.Allow)
      {
        return new PosTransactionResult(
         new PosTerminalOperationResult(false,
           new Ralsafen.Payment.Data.Entities.PosTransaction { State = Ralsafen.Payment.Data.Entities.PosTransactionState.Failed },
           "Даний термінал опрацьовує іншу транзакцію"),
             deviceId
           );
      }
      try
      {
        // The broker's token lets OnCancel or CancelAll abort both the lookup and the charge.
        var device = await _devicesQueryService.GetByIdAsync(deviceId, broker.CancellationToken);
        if (device is null)
        {
          LogDeviceNotFound(deviceId, task.Receipt.BookingId);
          return null;
        }
        // A missing payment, or a card amount of zero or below, leaves nothing to charge on the
        // card, so null is returned.
        if (task is null || !(task.Receipt?.ReceiptPayment?.Card > 0))
        {
          LogThereIsNoCardValue(deviceId, task!.Receipt!.BookingId);
          return null;
        }
        // Example: a receipt whose Card value is 250 sends 250 to the terminal.
        var amount = task.Receipt.ReceiptPayment.Card;
        var result = await _posTerminalCommands.ExecuteAsync(new PosTransactionCommand(device, amount, task, device.Id), broker.CancellationToken);
        // The payment may have completed on the terminal while the server link dropped or the
        // operation was cancelled; the result could not be reported, so a successful charge is
        // force-cancelled here by its session number.
        if (_hub is null || _hub.State != HubConnectionState.Connected || broker.CancellationToken.IsCancellationRequested)
        {
          // A force cancel needs the session number of the original charge; without one nothing
          // is reversed and the result is returned as is.
          if (result.IsSuccess && !string.IsNullOrEmpty(result.PosTransaction.SessionNumber))
          {
            task.Receipt.OriginalPaymentInformation = new Ralsafen.Payment.Data.Models.GambitPaymentInformation { SessionNumber = result.PosTransaction.SessionNumber };
            task.Receipt.Kind = PaymentOperationKind.ForceCancel;
            // The force cancel uses CancellationToken.None so that a cancellation which triggered this
            // branch cannot also abort the reversal; null is returned because the server is not
            // reachable to receive a result.
            result = await _posTerminalCommands.ExecuteAsync(new PosTransactionCommand(device, amount, task, device.Id), CancellationToken.None);
            if (!result.IsSuccess)
              LogReversalFailed(deviceId, task.Receipt.BookingId, result.ErrorMessage);
            return null;
          }
        }
        // Reached when the hub is still connected and the broker token is not cancelled, or when
        // there was nothing to reverse; failed terminal results are passed back too.
        return new PosTransactionResult(result, deviceId);
      }
      catch (Exception ex)
      {
        // Any exception, including a cancelled broker token, becomes a failed transaction with a
        // fixed message rather than an error on the hub call.
        LogError(ex, deviceId, task.Receipt.BookingId);
        return new PosTransactionResult(
         new PosTerminalOperationResult(false,
           new Ralsafen.Payment.Data.Entities.PosTransaction { State = Ralsafen.Payment.Data.Entities.PosTransactionState.Failed },
           "Можлива втрата з'єднання"),
             deviceId
           );
      }
      finally
      {
        // Runs on every path after Begin allowed the operation, including the null returns, so the
        // broker always releases the booking.
        _posTerminalOperationBroker.Finish(task.Receipt.BookingId);
      }
    }
    /// <summary>
    /// Raised by the application context. It sets the event only once a token exists, so a change
    /// without a token leaves StartAsync waiting.
    /// </summary>
    private void OnUserChanged(object? sender, EventArgs args)
    {
      if (IsAuthorized)
      {
        _manualResetEventSlim.Set();
      }
    }
    /// <summary>
    /// Also registered as the handler for the server's "HostInformation" request.
    /// </summary>
    private async Task<PosTerminalHost> GetHost()
    {
      return await _posTerminalHostService.GetHostAsync().ConfigureAwait(false);
    }
    /// <summary>
    /// Keeps only terminals whose device record exists and whose StartAsync returns true; the
    /// lookups run one after another.
    /// </summary>
    private async Task<List<PosTerminalDto>> GetAllActivePosTerminals(PosTerminalHost host)
    {
      var result = new List<PosTerminalDto>();
      foreach (var item in host.PosTerminals)
      {
        var device = await _devicesQueryService.GetByIdAsync(item.Id);
        if (device is not null)
        {
          if (await _posTerminalCommands.StartAsync(device.Id))
          {
            result.Add(item);
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Sends the active terminal list to the server. When the hub is missing or not connected, the
    /// stored host is cleared and nothing is sent.
    /// </summary>
    private async Task SyncHost()
    {
      if (_hub is null || _hub.State != HubConnectionState.Connected)
      {
        Interlocked.Exchange(ref _currentHost, null);
        return;
      }
      try
      {
        var host = await GetHost();
        // The count before filtering, used to pick a notification; with no stored host it is the
        // server's own count. Example: a stored host with 2 terminals and none starting gives 2 >
        // 0 and 0 active, so the error is shown. No stored host, a server count of 0 and 1
        // terminal started shows success.
        var originCount = _currentHost?.PosTerminals.Count ?? host.PosTerminals.Count;
        host.PosTerminals = await GetAllActivePosTerminals(host);
        if (originCount > 0 && host.PosTerminals.Count == 0)
        {
          _notificationManager.Value.Show("Невдалось під'єднатись до жодного POS терміналу\n Перевірьте з'єднання з терміналом\n при повторній невдачі - спробуйте перезавантажити термінал.", Notification.Wpf.NotificationType.Error);
        }
        else if (originCount == 0 && host.PosTerminals.Count > 0)
        {
          _notificationManager.Value.Show("Успішне під'єднання до POS терміналу", Notification.Wpf.NotificationType.Success);
        }
        // The host is stored as current only after the server accepted it; any failure leaves the
        // previous host in place and is logged.
        await _hub.InvokeAsync("SyncHost", host);
        Interlocked.Exchange(ref _currentHost, host);
      }
      catch (Exception ex)
      {
        LogError(ex);
      }
    }
    /// <summary>
    /// Each round waits ten seconds, then asks every registered provider to check its device. It
    /// re-syncs when any check fails or when no provider is registered.
    /// </summary>
    private async Task CheckTerminals(CancellationToken cancellationToken)
    {
      // The outer catch ends the loop on any escaping exception, such as the delay throwing once
      // the stopping token is cancelled.
      try
      {
        while (!cancellationToken.IsCancellationRequested)
        {
          // A fresh linked source each round scopes the delay and the checks to that round.
          using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
          await Task.Delay(10000, cts.Token);

          var providers = _accessor.GetAll().ToList();
          // With no providers, the host is re-synced every round, which calls StartAsync on its
          // terminals again.
          bool shouldSync = providers.Count == 0;
          foreach (var item in providers)
          {
            bool passed;
            try
            {
              passed = await item.Value.CheckDeviceAsync(cts.Token);
            }
            catch (Exception) when (!cancellationToken.IsCancellationRequested)
            {
              // A check that throws counts as failed, so monitoring goes on.
              passed = false;
            }
            if (!passed)
            {
              shouldSync = true;
              // The failing provider is removed from the accessor; the sync that follows decides
              // which terminals count as active.
              _accessor.Remove(item.Key);
              var terminal = _currentHost?.PosTerminals.Find(w => w.Id == item.Value.Id);
              if (terminal is not null)
              {
                _notificationManager.Value.Show(String.Format(Strings.ConnectionLostWith, terminal.Name), Notification.Wpf.NotificationType.Error);
              }
            }
          }
          if (shouldSync && !cancellationToken.IsCancellationRequested)
          {
            await SyncHost();
          }
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Runs in this order: wait for sign-in, subscribe to context events, connect the hub, then
    /// start the monitor on a token that StopAsync can cancel.
    /// </summary>
    public async Task StartAsync(CancellationToken cancellationToken)
    {
      if (!IsAuthorized)
      {
        _applicationContext.UserChanged += OnUserChanged;
        // This is a synchronous wait, so host startup does not continue before sign-in or
        // cancellation; the handler is removed either way.
        try
        {
          // On cancellation Wait throws, so StartAsync ends without connecting or subscribing.
          _manualResetEventSlim.Wait(cancellationToken);
        }
        finally
        {
          _applicationContext.UserChanged -= OnUserChanged;
        }
      }
      _applicationContext.ConfigurationChanged += _applicationContext_ConfigurationChanged;
      _applicationContext.DeviceSaved += _applicationContext_DeviceSaved;
      _applicationContext.RestartPosHost += RestartPosHost;
      // Returns only after the hub has connected and synced once, or after cancellation ends the
      // retries.
      await InitializeAsync(cancellationToken).ConfigureAwait(false);

      _stoppingCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
      _monitor = CheckTerminals(_stoppingCts.Token);
    }

    /// <summary>
    /// async void, so no caller observes its exceptions; SyncHost catches its own errors after the
    /// connection check.
    /// </summary>
    private async void _applicationContext_DeviceSaved(object? sender, EventArgs e)
    {
      await SyncHost();
    }

    /// <summary>
    /// Cancels running operations, detaches and disposes the old hub, then builds and connects a
    /// new one. With no cancellation token, the retry loop runs until a connection succeeds.
    /// </summary>
    private async void RestartPosHost(object? sender, EventArgs e)
    {
      _posTerminalOperationBroker.CancelAll();
      await StopHubAsync(true);
      await InitializeAsync(default);
    }

    /// <summary>
    /// The same restart sequence as RestartPosHost, run when the configuration changes.
    /// </summary>
    private async void _applicationContext_ConfigurationChanged(object? sender, EventArgs e)
    {
      _posTerminalOperationBroker.CancelAll();
      await StopHubAsync(true);
      await InitializeAsync(default);
    }

    /// <summary>
    /// Creates a new hub each time and registers the server methods and connection events before
    /// starting it, so no call arrives before its handler exists.
    /// </summary>
    private async Task InitializeAsync(CancellationToken cancellationToken)
    {
      _hub = _paymentHubFactory.CreatePosHost();
      _hub.On<Guid, PaymentTask, PosTransactionResult>("Invoke", Invoke);
      _hub.On<PosTerminalHost>("HostInformation", GetHost);
      _hub.On<int>("CancelOperation", OnCancel);
      _hub.Reconnected += _hub_Reconnected;
      _hub.Reconnecting += _hub_Reconnecting;
      _hub.Closed += _hub_Closed;

      await StartHubAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Retries once a second: starts the hub if it is disconnected, syncs, shows a connected
    /// notification and leaves the loop. SyncHost catches its own errors, so only a failing start
    /// or notification leads to a retry.
    /// </summary>
    private async Task StartHubAsync(CancellationToken cancellationToken)
    {
      if (_hub is null)
        return;
      while (true)
      {
        if (cancellationToken.IsCancellationRequested)
          break;
        try
        {
          if (_hub.State == HubConnectionState.Disconnected)
          {
            await _hub.StartAsync(cancellationToken).ConfigureAwait(false);
          }
          await SyncHost();
          _notificationManager.Value.Show(Strings.ConnectedToServer, Notification.Wpf.NotificationType.Success);
          break;
        }
        catch (Exception ex)
        {
          LogError(ex);
          await Task.Delay(1000, cancellationToken).ConfigureAwait(false);
          continue;
        }
      }
    }

    /// <summary>
    /// The server's request to cancel the operation running for a booking id.
    /// </summary>
    private Task OnCancel(int bookingId)
    {
      _posTerminalOperationBroker.Cancel(bookingId);
      return Task.CompletedTask;
    }

    /// <summary>
    /// Reconnecting, Closed and Reconnected all cancel running operations. A charge in flight then
    /// sees a cancelled broker token, and Invoke reverses it if it already succeeded with a session
    /// number.
    /// </summary>
    private Task _hub_Reconnecting(Exception? arg)
    {
      LogReconnecting();
      _posTerminalOperationBroker.CancelAll();
      return Task.CompletedTask;
    }
    private Task _hub_Closed(Exception? arg)
    {
      LogStopWebSocket();
      _posTerminalOperationBroker.CancelAll();
      return Task.CompletedTask;
    }
    /// <summary>
    /// Once the connection is back, the terminal list is sent to the server again.
    /// </summary>
    private async Task _hub_Reconnected(string? arg)
    {
      LogReconnected();
      _posTerminalOperationBroker.CancelAll();
      await SyncHost();
    }

    /// <summary>
    /// Detaches the hub without disposing it and removes the context handlers. It then cancels the
    /// monitor and waits until the monitor ends or the given token is cancelled.
    /// </summary>
    public async Task StopAsync(CancellationToken cancellationToken)
    {
      await StopHubAsync(false);
      _applicationContext.ConfigurationChanged -= _applicationContext_ConfigurationChanged;
      _applicationContext.DeviceSaved -= _applicationContext_DeviceSaved;
      _applicationContext.RestartPosHost -= RestartPosHost;
      if (_monitor is not null)
      {
        try
        {
          _stoppingCts!.Cancel(true);
        }
        finally
        {
          await Task.WhenAny(_monitor, Task.Delay(Timeout.InfiniteTimeSpan, cancellationToken)).ConfigureAwait(false);
        }
      }
    }

    /// <summary>
    /// Removes the connection event handlers so that a later close of this hub cannot cancel
    /// operations on a new one; the hub is disposed only when dispose is true.
    /// </summary>
    private async ValueTask StopHubAsync(bool dispose)
    {
      if (_hub is not null)
      {
        _posTerminalOperationBroker.CancelAll();
        _hub.Reconnected -= _hub_Reconnected;
        _hub.Reconnecting -= _hub_Reconnecting;
        _hub.Closed -= _hub_Closed;
        if (dispose)
        {
          await (_hub?.DisposeAsync() ?? ValueTask.CompletedTask);
        }
      }
    }

    /// <summary>
    /// Disposes the stopping source, cancels running operations, then disposes the hub and the wait
    /// event.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
      _stoppingCts?.Dispose();
      _posTerminalOperationBroker.CancelAll();
      await (_hub?.DisposeAsync() ?? ValueTask.CompletedTask);
      _manualResetEventSlim.Dispose();
      GC.SuppressFinalize(this);
    }
  }


}
