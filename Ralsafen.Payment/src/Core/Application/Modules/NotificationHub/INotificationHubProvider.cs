/*
 * Fire takes a device id and an event, and NewNotification delivers NotificationEventArgs to
 * subscribers.
 */
using System;

namespace Ralsafen.Payment.Core.Application.Modules.NotificationHub
{
    public interface INotificationHubProvider
    {
        event EventHandler<NotificationEventArgs>? NewNotification;
        void Fire(int deviceId, NotificationEvent notificationEvent);
    }
}
