/*
 * Exercises the payment-terminal layer end to end: the factory builds a terminal for each
 * protocol, and the tests either drive it against a local TransactionSystemTerminal or
 * Privat24Terminal host, or feed bytes straight into the Privat24 message pipe, the message
 * builder and the message reader. Each test that starts a host cancels its token and then awaits
 * the host's task, so the host stops and any exception it raised fails the test.
 */
using System.IO.Pipelines;
using System.Text;
using Ralsafen.POS;
using Ralsafen.POS.Privat24.Tcp;
using Ralsafen.POS.TransactionSystems;
using Ralsafen.Stubs.Hosts;

namespace Ralsafen.Tests;

public class PosTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own factory.
    /// </summary>
    private readonly TerminalFactory _factory = new();

    [Fact]
    public async Task TransactionSystemTerminalSellsRefundsCancelsAndRefusesAnUnknownRrn()
    {
        // The port was free only when it was probed, and another process could take it before the
        // host binds.
        var port = Ports.Free();
        using var stop = new CancellationTokenSource();
        using var terminal = _factory.Create(Guid.NewGuid(), TerminalProtocols.TransactionSystem, TerminalOptions.CreateTcp("127.0.0.1", port));
        // RunAsync is started but not awaited before StartAsync, so the host is already running
        // when the terminal starts.
        var standIn = new TransactionSystemTerminal("127.0.0.1", port).RunAsync(stop.Token);
        await terminal.StartAsync();

        var sale = await terminal.SaleAsync(new SaleCommand(12.34m, "980", null));
        Assert.True(sale.IsSuccess);
        Assert.False(string.IsNullOrEmpty(sale.Rrn));
        // The currency goes in as the string "980" and must come back as the number 980.
        Assert.Equal(980, sale.CurrencyNumber);

        Assert.True((await terminal.RefundAsync(new RefundCommand(2m, sale.Rrn, null, "980", null))).IsSuccess);
        // A refund is accepted only for an RRN the host issued earlier, and "999999999999" was
        // never issued.
        Assert.False((await terminal.RefundAsync(new RefundCommand(2m, "999999999999", null, "980", null))).IsSuccess);
        // A same-day cancel finds the sale by its CheckNumber and full amount, and the reply
        // repeats the sale's RRN.
        var cancel = await terminal.CancelAsync(new CancelOperationWithinDay(12.34m, sale.CheckNumber, "980", null));
        Assert.True(cancel.IsSuccess);
        Assert.Equal(sale.Rrn, cancel.Rrn);
        Assert.Equal(TransactionSystemTerminal.TerminalId, await terminal.GetTerminalIdAsync());

        stop.Cancel();
        await standIn;
    }

    [Fact]
    public async Task TransactionSystemListenerTakesTheTerminalAgainAfterAWaitForItTimedOut()
    {
        var port = Ports.Free();
        using var terminal = _factory.Create(Guid.NewGuid(), TerminalProtocols.TransactionSystem, TerminalOptions.CreateTcp("127.0.0.1", port));
        // The first host serves a single start and is then stopped, which leaves the terminal's
        // earlier connection with no peer.
        using (var first = new CancellationTokenSource())
        {
            var standIn = new TransactionSystemTerminal("127.0.0.1", port).RunAsync(first.Token);
            await terminal.StartAsync();
            first.Cancel();
            await standIn;
        }
        // Nothing runs on the port here, so this start can only end through the 300 ms token. The
        // test expects it to return rather than throw, with IsConnected false.
        await terminal.StartAsync(new CancellationTokenSource(300).Token);
        Assert.False(terminal.IsConnected);

        using var stop = new CancellationTokenSource();
        var again = new TransactionSystemTerminal("127.0.0.1", port).RunAsync(stop.Token);
        // A plain start against the new host must connect again, so a wait that timed out must not
        // leave the terminal unable to reconnect.
        await terminal.StartAsync();
        Assert.True(terminal.IsConnected);
        Assert.True((await terminal.SaleAsync(new SaleCommand(5m, "980", null))).IsSuccess);
        stop.Cancel();
        await again;
    }

    [Fact]
    public async Task Privat24PipeKeepsTheStartOfTheNextFrameReadWithTheEndOfTheLast()
    {
        // An in-memory pipe stands in for the socket, so the test controls exactly where each
        // write ends.
        var wire = new Pipe();
        var pipe = new Privat24MessagePipe();
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        _ = pipe.Start(wire.Reader.AsStream(), stop.Token);

        // The first write holds one complete NUL-terminated frame plus the opening bytes of the
        // next one. Only PingDevice may come out of it.
        await wire.Writer.WriteAsync("{\"method\":\"PingDevice\",\"step\":0}\0{\"method\":\"Purch"u8.ToArray());
        Assert.Equal(Privat24Method.PingDevice, (await pipe.MessageChannel.ReadAsync(stop.Token)).Method);
        // The rest of the frame is useful only if the pipe kept "{"method":"Purch" from the last
        // write and joins it to "ase"…, giving Purchase.
        await wire.Writer.WriteAsync("ase\",\"step\":0}\0"u8.ToArray());
        Assert.Equal(Privat24Method.Purchase, (await pipe.MessageChannel.ReadAsync(stop.Token)).Method);
        stop.Cancel();
    }

    [Fact]
    public async Task Privat24TerminalPurchasesAndMapsARefusalToItsMessage()
    {
        using var stop = new CancellationTokenSource();
        // Port 0 is passed, and Port is read only after Start, once the host has bound.
        var standIn = new Privat24Terminal(0);
        standIn.Start();
        var running = standIn.RunAsync(stop.Token);
        using var terminal = _factory.Create(Guid.NewGuid(), TerminalProtocols.PrivatBankJson, TerminalOptions.CreateTcp("127.0.0.1", standIn.Port));

        var purchase = await terminal.SaleAsync(new SaleCommand(25m, "980", "M1"));
        Assert.True(purchase.IsSuccess);
        Assert.Equal(Privat24Terminal.TerminalId, purchase.TerminalId);
        Assert.NotNull(purchase.At);

        var refused = await terminal.RefundAsync(new RefundCommand(5m, "000000000000", null, "980", "M1"));
        Assert.False(refused.IsSuccess);
        // The refusal's ErrorMessage is the text the host sent, passed through unchanged.
        Assert.Equal("Помилка", refused.ErrorMessage);
        Assert.Equal(Privat24Terminal.TerminalId, await terminal.GetTerminalIdAsync());
        // A token that is already cancelled must make the device check return false instead of
        // throwing.
        Assert.False(await terminal.CheckDeviceAsync(new CancellationToken(true)));

        stop.Cancel();
        await running;
    }

    [Fact]
    public async Task ServusTerminalPurchasesAndVoidsOnce()
    {
        await using var terminal = _factory.Create(Guid.NewGuid(), TerminalProtocols.ServusSystem990, TerminalOptions.CreateTcp("127.0.0.1", 2000));
        await terminal.StartAsync();

        var purchase = await terminal.SaleAsync(new SaleCommand(100m, "980", null));
        Assert.True(purchase.IsSuccess);
        // For this protocol the sale reply carries the same value as CheckNumber and as
        // SessionNumber.
        Assert.Equal(purchase.CheckNumber, purchase.SessionNumber);

        var voided = new CancelOperationWithinDay(100m, purchase.CheckNumber, "980", null);
        Assert.True((await terminal.CancelAsync(voided)).IsSuccess);
        // The same void a second time must fail, so a check can be voided only once.
        Assert.False((await terminal.CancelAsync(voided)).IsSuccess);
    }

    [Fact]
    public void BPOS1HasNoProtocolCode()
    {
        // Create throws for BPOS1 at once, before any connection is tried.
        Assert.Throws<NotSupportedException>(() => _factory.Create(Guid.NewGuid(), TerminalProtocols.BPOS1, TerminalOptions.CreateTcp("127.0.0.1", 1)));
    }

    [Fact]
    public void MessageBuilderSortsTagsAndWritesMinorUnitsInALengthFrame()
    {
        // Tags come out ordered by their number (00 session, 03 operation, 05 amount) whatever
        // order the With calls use. The amount 12.345 becomes 1234 minor units, not 1235.
        using var built = TerminalMessageBuilder.Create(TerminalDataTypes.STX)
            .WithOperation(TerminalOperation.Sale).WithAmount(12.345m).WithSessionNumber(7).Build();
        var bytes = new MemoryStream();
        built.CopyTo(bytes);

        var payload = "\u000200=7\u001c03=S\u001c05=1234";
        // The frame is a two-byte length, here 0 then 18, followed by an STX-led ASCII payload
        // with 0x1C between fields and none after the last.
        Assert.Equal([0, (byte)payload.Length, .. Encoding.ASCII.GetBytes(payload)], bytes.ToArray());
    }

    [Fact]
    public void MessageReaderDropsTheLastByteWhenNoSeparatorEndsTheMessage()
    {
        // Every field ends with 0x1C, so each value is read whole, and tag 59 is parsed as
        // yyyyMMddHHmmss.
        var framed = MessageReader.Parse<ProtocolResponseMessage>(Encoding.ASCII.GetBytes("00=7\u001c06=00\u001c59=20240131235959\u001c05=100\u001c"));
        Assert.Equal((7, "00", "100"), (framed.SessionNumber, framed.ResultCode, framed.Amount));
        Assert.Equal(new DateTime(2024, 1, 31, 23, 59, 59), framed.DATE_TIME_TRANS);
        Assert.True(framed.IsOk());

        // With no separator at the end, the last byte is dropped, so "100" is read as "10"; result
        // code "14" is not OK.
        var unframed = MessageReader.Parse<ProtocolResponseMessage>(Encoding.ASCII.GetBytes("06=14\u001c05=100"));
        Assert.Equal(("14", "10"), (unframed.ResultCode, unframed.Amount));
        Assert.False(unframed.IsOk());
    }
}
