// Stand-in for the booking server (the code calls it Gambit), a server that can't be had here. It takes
// the Vchasno receipts' fiscal data, pushes payment tasks to a device's hub and invokes card payments on
// the POS host's hub, so that a person (POST api/tasks/{device}, POST api/pos/{terminal}) or a test can
// drive the program. Bearer tokens are accepted as sent. Its sign-in server is SignInServer.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

namespace Ralsafen.Stubs.Hosts;

public sealed class BookingServer
{
    /// <summary>Fiscal data of Vchasno receipts, by tag.</summary>
    public ConcurrentDictionary<string, JsonElement> VchasnoReceipts { get; } = new();
    /// <summary>Bookings the devices began printing.</summary>
    public ConcurrentQueue<int> Begun { get; } = new();
    /// <summary>Results the devices reported, as they sent them.</summary>
    public ConcurrentQueue<JsonElement> Ended { get; } = new();
    /// <summary>The POS hosts' terminal lists, by connection.</summary>
    public ConcurrentDictionary<string, JsonElement> PosHosts { get; } = new();

    public static WebApplication Create(string url)
    {
        var builder = StandInWebApp.CreateBuilder(url);
        builder.Services.AddSingleton<BookingServer>();
        builder.Services.AddSignalR();
        var app = builder.Build();
        var booking = app.Services.GetRequiredService<BookingServer>();

        app.MapPost("api/payment/vchasno/{tag}", (string tag, JsonElement receipt) =>
        {
            booking.VchasnoReceipts[tag] = receipt;
            return Results.Ok();
        });
        app.MapPost("api/tasks/{device}", async (Guid device, JsonElement task, IHubContext<PaymentHub> hub) =>
        {
            await hub.Clients.Group(device.ToString()).SendAsync("Start", task);
            return Results.Accepted();
        });
        app.MapPost("api/pos/{terminal}", async (Guid terminal, JsonElement task, IHubContext<PosHostHub> hub) =>
        {
            var host = booking.PosHosts.FirstOrDefault(x => x.Value.GetProperty("PosTerminals").EnumerateArray().Any(t => t.GetProperty("Id").GetGuid() == terminal)).Key;
            if (host is null)
                return Results.NotFound();
            return Results.Json(await hub.Clients.Client(host).InvokeAsync<JsonElement>("Invoke", terminal, task, CancellationToken.None));
        });
        app.MapHub<PaymentHub>("hubs/payment");
        app.MapHub<PosHostHub>("hubs/pos-host");
        SignInServer.Map(app);
        return app;
    }
}

/// <summary>
/// A device's connection, grouped by the device's UniqId from the query string.
/// </summary>
public sealed class PaymentHub(BookingServer booking) : Hub
{
    public override async Task OnConnectedAsync()
    {
        if (Context.GetHttpContext()?.Request.Query["device"].ToString() is { Length: > 0 } device)
            await Groups.AddToGroupAsync(Context.ConnectionId, device);
        await base.OnConnectedAsync();
    }

    public void Begin(int bookingId) => booking.Begun.Enqueue(bookingId);

    /// <summary>
    /// Takes a device's result and acknowledges it with Received.
    /// </summary>
    public async Task End(JsonElement task)
    {
        booking.Ended.Enqueue(task);
        await Clients.Caller.SendAsync("Received", task);
    }
}

public sealed class PosHostHub(BookingServer booking) : Hub
{
    public void SyncHost(JsonElement host) => booking.PosHosts[Context.ConnectionId] = host;

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        booking.PosHosts.TryRemove(Context.ConnectionId, out _);
        return base.OnDisconnectedAsync(exception);
    }
}
