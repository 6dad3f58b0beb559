/*
 * Turns notification hub events into display items and keeps the latest 20 per device id, newest
 * first. The view model subscribes to the hub in its constructor. Each event is converted by
 * NotificationItem.Create and inserted at the front of its device's bucket. It is also added to
 * the visible Events list when that device is the selected one. Select swaps the visible list by
 * clearing Events and copying in the stored bucket of the chosen device. The bucket dictionary is
 * static, so all instances of the view model share its contents.
 */
using Ralsafen.Payment.Core.Application.Modules.NotificationHub;
using Ralsafen.Payment.Data.Entities;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;

namespace Ralsafen.Pay.ViewModels
{
    public record NotificationItem(string Title, string Message, Wpf.Ui.Controls.InfoBarSeverity Severity)
    {
        public static NotificationItem Create(NotificationEvent notificationEvent)
        {
            // Each listed trigger maps to its own localized title, and any trigger not listed
            // falls back to the generic Operation title.
            string title = (notificationEvent.Trigger switch
            {
                EventTrigger.ZReport => Properties.Strings.ZReport,
                EventTrigger.XReport => Properties.Strings.XReport,
                EventTrigger.ServiceReceipt => Properties.Strings.ServiceReceipt,
                EventTrigger.ConnectionWithDevice => Properties.Strings.ConnectionWithDevice,
                EventTrigger.DisconnectionWithDevice => Properties.Strings.DisconnectionWithDevice,
                EventTrigger.NewReceipt => Properties.Strings.NewReceipt,
                EventTrigger.Error => Properties.Strings.Error,
                EventTrigger.ConnectionWithServer => Properties.Strings.ConnectionWithServer,
                EventTrigger.DisconnectionWithServer => Properties.Strings.DisconnectionWithServer,
                EventTrigger.IntegratedReportPrinting => Properties.Strings.IntegratedReportPrinting,
                EventTrigger.PeriodicalReportPrinting => Properties.Strings.PeriodicalReportPrinting,
                EventTrigger.VoidReceiptPrinting => Properties.Strings.VoidReceiptPrinting,
                EventTrigger.CopyLastReceiptPrinting => Properties.Strings.CopyLastReceiptPrinting,
                _ => Properties.Strings.Operation
            });

            // Any severity value not matched here is shown as Informational.
            Wpf.Ui.Controls.InfoBarSeverity severity = notificationEvent.Severity switch
            {
                EventSeverity.Info => Wpf.Ui.Controls.InfoBarSeverity.Informational,
                EventSeverity.Warning => Wpf.Ui.Controls.InfoBarSeverity.Warning,
                EventSeverity.Success => Wpf.Ui.Controls.InfoBarSeverity.Success,
                EventSeverity.Error => Wpf.Ui.Controls.InfoBarSeverity.Error,
                _ => Wpf.Ui.Controls.InfoBarSeverity.Informational
            };

            // The null check here comes after Trigger and Severity were already read above, so a
            // null event fails before reaching it. A driver result, when present, goes before the
            // message, and an empty message with it is still shown.
            string message = 
                notificationEvent is not null ? 
                    notificationEvent.DriverResult is null ? 
                        (!string.IsNullOrEmpty(notificationEvent.Message) ? 
                            $"[{notificationEvent.At:dd.MM.yy HH:mm:ss}] {notificationEvent.Message}" : 
                            notificationEvent.Severity == EventSeverity.Success ?
                                $"[{notificationEvent.At:dd.MM.yy HH:mm:ss}] {Properties.Strings.Success}!" :
                                notificationEvent.Severity == EventSeverity.Error ?
                                    $"[{notificationEvent.At:dd.MM.yy HH:mm:ss}] {Properties.Strings.Error}!" : $"[{notificationEvent.At:dd.MM.yy HH:mm:ss}]") :
                        $"[{notificationEvent.At:dd.MM.yy HH:mm:ss}] {notificationEvent.DriverResult} {notificationEvent.Message}" :
                    $"[{notificationEvent.At:dd.MM.yy HH:mm:ss}]";

            // Title, message and severity are worked out independently. The message always starts
            // with the bracketed timestamp in dd.MM.yy HH:mm:ss form. With no message and no
            // driver result, a Success or Error event gets the localized word and an exclamation
            // mark, while Info or Warning shows the timestamp alone.
            return new NotificationItem(title, message, severity);
        }
    }
}

namespace Ralsafen.Pay.ViewModels
{
    public partial class NotificationListViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        /// <summary>
        /// Visible list for the selected device only, filled from the bucket by Select and then
        /// kept in step by the notification handler.
        /// </summary>
        public ObservableCollection<NotificationItem> Events { get; } = new ObservableCollection<NotificationItem>();
        
        private readonly INotificationHubProvider _notificationHubProvider;

        /// <summary>
        /// Set through Select; the notification handler compares its Id against each event's device
        /// id.
        /// </summary>
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private Device? _selected;

        public NotificationListViewModel(INotificationHubProvider notificationHubProvider)
        {
            _notificationHubProvider = notificationHubProvider;
            // Events that arrive before any device is selected are still stored in the bucket, so
            // they appear once that device is selected.
            _notificationHubProvider.NewNotification += _notificationHubProvider_NewNotification;
        }

        [CommunityToolkit.Mvvm.Input.RelayCommand]
        public void Select(Device device)
        {
            Selected = device;
            // Cleared before refilling so that items of the previously selected device do not
            // remain; a null device or one with no stored events leaves the list empty.
            Events.Clear();

            if (Selected is not null && _eventBucket.TryGetValue(Selected.Id, out var events))
            {
                foreach (var e in events)
                {
                    Events.Add(e);
                }
            }
        }

        /// <summary>
        /// Keyed by device id, with each list ordered newest first and capped at 20 by the handler.
        /// </summary>
        private static readonly ConcurrentDictionary<int, List<NotificationItem>> _eventBucket = new ConcurrentDictionary<int, List<NotificationItem>>();
        
        private void _notificationHubProvider_NewNotification(object? sender, NotificationEventArgs e)
        {
            var notificationEvent = e.Event;
            var id = e.DeviceId;

            var notificationItem = NotificationItem.Create(notificationEvent);

            // The first event for an id creates its empty list.
            var events = _eventBucket.GetOrAdd(id, (_) => new List<NotificationItem>());

            events.Insert(0, notificationItem);

            // The insert raises the count by one, so at most 21 items are present here. For
            // example, 20 stored items become 21, and removing index 20 drops the oldest, leaving
            // 20.
            if (events.Count > 20)
            {
                events.RemoveAt(20);
            }

            // The same item instance goes into both the bucket and the visible list, and the same
            // cap of 20 applies.
            if (Selected is not null && Selected.Id == e.DeviceId)
            {
                Events.Insert(0, notificationItem);

                if (Events.Count > 20)
                {
                    Events.RemoveAt(20);
                }
            }
        }
    }
}
