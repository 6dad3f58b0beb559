/*
 * Severity levels for notifications, where Information is an alias of Info.
 */
namespace Ralsafen.Payment.Core.Application.Modules.NotificationHub
{
    public enum EventSeverity
    {
        Success = 0,
        Error = 1,
        Warning = 3,
        Info = 4,
        Information = Info,
    }
}
