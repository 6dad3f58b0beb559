using System.Net.Http.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Ralsafen.Payment.Core.Application.Context;
using Ralsafen.Payment.Core.Application.Modules.PosTerminalHost;
using Ralsafen.Payment.Core.Application.Services.Login;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Ralsafen.Stubs.Hosts;

namespace Ralsafen.Tests;

public class HubTests : IAsyncLifetime
{
    private readonly CoreServices _core = new();
    private readonly WebApplication _booking = BookingServer.Create("http://127.0.0.1:0");

    public async Task InitializeAsync()
    {
        await _booking.StartAsync();
        var context = _core.Get<ApplicationContext>();
        // Host is the server's actual address, known only after StartAsync, and both settings are
        // in place before any hub is created.
        context.SetConfiguration(new Configuration { Id = 1, Host = new Uri(_booking.Urls.First()) });
        context.SetUser(new User { Login = "cashier", AccessToken = "token" });
    }

    public async Task DisposeAsync()
    {
        await _core.DisposeAsync();
        await _booking.DisposeAsync();
    }

    [Fact]
    public async Task DeviceHubTakesPushedTasksAndItsResultsAreAcknowledged()
    {
        var device = new Device { UniqId = Guid.NewGuid() };
        await using var hub = _core.Get<IPaymentHubFactory>().Create(device);
        var started = new TaskCompletionSource<PaymentTask>();
        var received = new TaskCompletionSource<PaymentTask>();
        // Handlers are registered before StartAsync so a push that arrives right after connecting
        // is not missed.
        hub.On<PaymentTask>("Start", x => started.TrySetResult(x));
        hub.On<PaymentTask>("Received", x => received.TrySetResult(x));
        await hub.StartAsync();

        using var http = new HttpClient { BaseAddress = new Uri(_booking.Urls.First()) };
        (await http.PostAsJsonAsync($"api/tasks/{device.UniqId}", CoreServices.Task(42, new ReceiptPayment(10, 0, 0)))).EnsureSuccessStatusCode();
        // Posting a task for the device's UniqId makes the server push it to that device's hub as
        // Start; the wait is capped at ten seconds.
        var task = await started.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(42, task.Receipt.BookingId);

        // End with Printed and ReceiptId 9 is answered with Received carrying the same id, and the
        // server lists booking 42 as begun.
        await hub.InvokeAsync("Begin", 42);
        await hub.InvokeAsync("End", task with { Status = PaymentTaskStatus.Printed, ReceiptId = 9 });
        Assert.Equal(9, (await received.Task.WaitAsync(TimeSpan.FromSeconds(10))).ReceiptId);
        Assert.Equal([42], _booking.Services.GetRequiredService<BookingServer>().Begun);
    }

    [Fact]
    public async Task PosHostHubSyncsItsTerminals()
    {
        await using var hub = _core.Get<IPaymentHubFactory>().CreatePosHost();
        await hub.StartAsync();
        var terminal = new PosTerminalDto { Id = Guid.NewGuid(), Name = "Terminal" };

        await hub.InvokeAsync("SyncHost", new PosTerminalHost { PosTerminals = [terminal] });

        var booking = _booking.Services.GetRequiredService<BookingServer>();
        var host = Assert.Single(booking.PosHosts).Value;
        // The server keeps the host as raw JSON, so the terminal id is read back by property name.
        Assert.Equal(terminal.Id, host.GetProperty("PosTerminals")[0].GetProperty("Id").GetGuid());
    }
}
