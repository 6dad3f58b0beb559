/*
 * Kinds of events a notification can come from. Many alias names share the value of a base member;
 * for example, DeviceConnected and ConnectionWithDevice both equal DriverConnect. Because aliases
 * are equal values, comparisons cannot tell them apart, and ToString may return any name that
 * shares the value.
 */
namespace Ralsafen.Payment.Core.Application.Modules.NotificationHub
{
    public enum EventTrigger
    {
        ZReport = 0,
        XReport = 1,
        ServiceReceipt = 2,
        DriverConnect = 4,
        DriverDiscounnect = 5,
        Receipt = 6,
        Error = 7,
        HubConnect = 8,
        HubDisconnect = 9,
        NullReceipt = 10,
        DuplicateReceipt = 11,
        Report = 12,
        PeriodicReport = 13,
        DeviceConnected = DriverConnect,
        ConnectionWithDevice = DriverConnect,
        DeviceDisconnected = DriverDiscounnect,
        DisconnectionWithDevice = DriverDiscounnect,
        RemoteCommendStart = HubConnect,
        ConnectionWithServer = HubConnect,
        RemoteCommendStop = HubDisconnect,
        DisconnectionWithServer = HubDisconnect,
        NewReceipt = Receipt,
        IntegratedReportPrinting = Report,
        PeriodicalReportPrinting = PeriodicReport,
        VoidReceiptPrinting = NullReceipt,
        CopyLastReceiptPrinting = DuplicateReceipt
    }
}
