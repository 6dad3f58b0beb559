/*
 * Raises NewNotification on the WPF application's dispatcher, so subscribers run on the UI thread.
 * Any exception from dispatching or from a handler is logged instead of propagated. When there is
 * no current Application or dispatcher, nothing is raised.
 */
using Ralsafen.Payment.Core.Application.Modules.NotificationHub;
using Ralsafen.Payment.Data.Entities;
using Microsoft.Extensions.Logging;

namespace Ralsafen.Pay.Services.Notifications;

public sealed partial class NotificationHubProvider(ILogger<NotificationHubProvider> logger) : INotificationHubProvider
{
    private readonly ILogger<NotificationHubProvider> _logger = logger;

    public event EventHandler<NotificationEventArgs>? NewNotification;

    /// <summary>
    /// This is a source-generated logging method. SkipEnabledCheck means it does not first ask
    /// whether Error logging is enabled.
    /// </summary>
    [LoggerMessage(
        EventName = "NotificationHubProviderError",
        Level = LogLevel.Error,
        Message = "Message on sending notification for device : {Device} trigger: {Trigger}; severity: {Severity}",
        EventId = 1,
        SkipEnabledCheck = true
    )]
    private partial void LogError(Exception ex, int device, EventTrigger trigger, EventSeverity severity);

    public void Fire(int deviceId, NotificationEvent notificationEvent)
    {
        try
        {
            // Invoke is synchronous, so Fire blocks until every handler has finished. The provider
            // and the arguments are passed as parameters rather than captured.
            System.Windows.Application.Current?.Dispatcher?.Invoke(new Action<NotificationHubProvider, int, NotificationEvent>((o, device, data) =>
            {
                o.NewNotification?.Invoke(o, new NotificationEventArgs(data, device));
            }), this, deviceId, notificationEvent);
        }
        catch (Exception ex)
        {
            LogError(ex, deviceId, notificationEvent.Trigger, notificationEvent.Severity);
        }
    }

    /// <summary>
    /// Notifies using only the entity's Id.
    /// </summary>
    public void Fire(Device device, NotificationEvent notificationEvent)
    {
        Fire(device.Id, notificationEvent);
    }
}
