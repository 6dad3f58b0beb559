/*
 * Holds one notification as an immutable record of trigger, severity, optional driver result and
 * message, stamped with local time, and wraps it with a device id so it can be raised as standard
 * event arguments.
 */
namespace Ralsafen.Payment.Core.Application.Modules.NotificationHub;

using Ralsafen.Payment.Services;

public record NotificationEvent(
	Ralsafen.Payment.Core.Application.Modules.NotificationHub.EventTrigger Trigger,
	Ralsafen.Payment.Core.Application.Modules.NotificationHub.EventSeverity Severity = EventSeverity.Info,
	DriverResult DriverResult = null,
	string Message = null)
{
	/// <summary>
	/// Set from the local clock when the record is built, unless an object initializer supplies a
	/// value.
	/// </summary>
	public DateTimeOffset At { get; init; } = DateTimeOffset.Now;
}

public class NotificationEventArgs : EventArgs
{
    public NotificationEvent Event { get; }

    public int DeviceId { get; }

    public NotificationEventArgs(
        NotificationEvent @event,
        int deviceId)
    {
        Event = @event;
        DeviceId = deviceId;
    }
}
