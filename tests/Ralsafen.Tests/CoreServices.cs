/*
 * Builds a dependency-injection container with the payment core's registrations over a test
 * database of its own, and gives tests helpers to resolve services, save a TCP device, make a
 * DefaultDriver and build a one-good sale PaymentTask. Every notification the core fires lands in
 * a NotificationRecorder that tests read afterwards. Disposal releases the provider first and the
 * database after it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Ralsafen.Payment.Core;
using Ralsafen.Payment.Core.Application.Context;
using Ralsafen.Payment.Core.Application.Driver;
using Ralsafen.Payment.Core.Application.Modules.NotificationHub;
using Ralsafen.Payment.Core.Application.Queries.Devices;
using Ralsafen.Payment.Data;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Ralsafen.POS;
using Ralsafen.Stubs.Artsoft;

namespace Ralsafen.Tests;

/// <summary>
/// The core's services registered as the program registers them, on a database of the test's own;
/// notifications are kept for the test to read.
/// </summary>
public sealed class CoreServices : IAsyncDisposable
{
    private readonly TestDatabase _database = new();

    public CoreServices()
    {
        // Notifications is already set here, since property initializers run before the
        // constructor body, so the same recorder the tests read is the one registered as
        // INotificationHubProvider.
        Provider = new ServiceCollection()
            .AddLogging()
            .AddSingleton(_database.Factory)
            .AddRalsafenPayment()
            .AddTerminalFactory()
            .AddSingleton<IArtsoftProviderFactory, ArtsoftProviderFactory>()
            .AddSingleton<INotificationHubProvider>(Notifications)
            .BuildServiceProvider();
    }

    public ServiceProvider Provider { get; }
    public NotificationRecorder Notifications { get; } = new();
    public IDbContextFactory<PaymentDatabaseContext> Factory => _database.Factory;
    public T Get<T>() where T : notnull => Provider.GetRequiredService<T>();

    public async Task<Device> AddDeviceAsync(string name, PrinterType type, int port = 9100, int? posTerminalId = null, string? token = null)
        => await Get<IDevicesCommandService>().SaveAsync(new Device
        {
            Name = name,
            UniqId = Guid.NewGuid(),
            PrinterType = type,
            ConnectionType = ConnectionType.Tcp,
            IpAddress = "127.0.0.1",
            Port = port,
            PosTerminalId = posTerminalId,
            Token = token,
        });

    /// <summary>
    /// Built from the container's printer factory, POS terminal commands and logger factory; the
    /// tests dispose the driver themselves.
    /// </summary>
    public DefaultDriver DefaultDriver(Device device)
        => new(device, Get<IArtsoftProviderFactory>(), Get<Ralsafen.Payment.Core.Application.IPosTerminalCommands>(), Get<Microsoft.Extensions.Logging.ILoggerFactory>());

    /// <summary>
    /// A sale for patient 3 with one good of the given cost (100 unless stated) and the fixed
    /// arguments 5 and Start; the payment is taken as given, so a payment that does not cover the
    /// cost is left for the code under test to judge.
    /// </summary>
    public static PaymentTask Task(int bookingId, ReceiptPayment payment, decimal cost = 100, Guid? operationId = null) => new(new GambitReceipt
    {
        BookingId = bookingId,
        PatientId = 3,
        Kind = PaymentOperationKind.Sale,
        ReceiptPayment = payment,
        Goods = [new GambitReceiptGood { Name = "Consultation", Code = "C1", Cost = cost, Count = 1, Tax = new GoodTaxCode(1, 1) }],
    }, 5, PaymentTaskStatus.Start, operationId);

    public async ValueTask DisposeAsync()
    {
        // The provider goes first, then the database its services were built on.
        await Provider.DisposeAsync();
        _database.Dispose();
    }
}

public sealed class NotificationRecorder : INotificationHubProvider
{
    public List<(int DeviceId, NotificationEvent Event)> Events { get; } = [];

    public event EventHandler<NotificationEventArgs>? NewNotification;

    public void Fire(int deviceId, NotificationEvent notificationEvent)
    {
        // The list is changed under a lock on itself, and the event is raised after the lock is
        // released, with the same device id and event.
        lock (Events)
            Events.Add((deviceId, notificationEvent));
        NewNotification?.Invoke(this, new NotificationEventArgs(notificationEvent, deviceId));
    }
}
