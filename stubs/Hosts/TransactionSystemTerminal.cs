// Stand-in for a TransactionSystem card terminal, a device that can't be had here. Such a terminal
// connects over TCP to the listener the program opens and speaks length-framed messages: control frames
// 00 01 XX (ENQ, ACK, EOT) and messages of a 2-byte length, STX and tag=value fields ending with FS.
using System.Net.Sockets;
using System.Text;

namespace Ralsafen.Stubs.Hosts;

public sealed class TransactionSystemTerminal(string host, int port)
{
    private const byte Stx = 0x02, Eot = 0x04, Enq = 0x05, Ack = 0x06, Fs = 28;
    public const string TerminalId = "TS000001";

    private record Operation(int Session, string Cheque, string Rrn, string Amount)
    {
        public bool Cancelled { get; set; }
        public bool Refund { get; init; }
    }

    private readonly List<Operation> _operations = [];
    private int _sessions;

    /// <summary>
    /// Connects to the program's listener, serves it, and connects again whenever the link drops.
    /// </summary>
    public async Task RunAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                using var client = new TcpClient();
                await client.ConnectAsync(host, port, cancellationToken);
                await ServeAsync(client.GetStream(), cancellationToken);
            }
            catch (Exception) when (!cancellationToken.IsCancellationRequested)
            {
            }
            catch (OperationCanceledException)
            {
                return;
            }
            await Task.Delay(500, cancellationToken).ContinueWith(_ => { });
        }
    }

    private async Task ServeAsync(Stream stream, CancellationToken cancellationToken)
    {
        var session = 0;
        while (true)
        {
            var frame = await ReadFrameAsync(stream, cancellationToken);
            if (frame.Length == 1)
            {
                if (frame[0] == Enq)
                {
                    session = Interlocked.Increment(ref _sessions);
                    await WriteAsync(stream, [0, 1, Ack], cancellationToken);
                    await WriteMessageAsync(stream, [("00", session.ToString()), ("03", "?")], cancellationToken);
                    await ReadFrameAsync(stream, cancellationToken);
                }
                continue;
            }
            if (frame.Length == 0 || frame[0] != Stx)
                continue;

            var fields = Encoding.ASCII.GetString(frame, 1, frame.Length - 1)
                .Split((char)Fs, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Split('=', 2))
                .ToDictionary(x => x[0], x => x.Length > 1 ? x[1] : "");
            await WriteAsync(stream, [0, 1, Ack], cancellationToken);
            await WriteMessageAsync(stream, Handle(session, fields), cancellationToken);
            await ReadFrameAsync(stream, cancellationToken);
            await WriteAsync(stream, [0, 1, Eot], cancellationToken);
        }
    }

    /// <summary>
    /// Sale, refund by RRN, cancel by cheque number (or RRN), forced cancel by the original session,
    /// terminal id and day close. An unknown RRN, cheque or session is refused with code 12.
    /// </summary>
    private List<(string, string)> Handle(int session, Dictionary<string, string> fields)
    {
        var operation = fields.GetValueOrDefault("03", "");
        var amount = fields.GetValueOrDefault("05", "0");
        lock (_operations)
        {
            Operation? done = null;
            switch (operation)
            {
                // A sale is approved at once, with no card read or checked, whereas a real card
                // terminal waits for a card and can decline it.
                case "S":
                    done = Add(session, amount, false);
                    break;
                case "R":
                    if (_operations.Exists(x => !x.Refund && !x.Cancelled && x.Rrn == fields.GetValueOrDefault("43")))
                        done = Add(session, amount, true);
                    break;
                case "C":
                    done = _operations.Find(x => !x.Cancelled && (fields.TryGetValue("17", out var cheque) ? x.Cheque == cheque : x.Rrn == fields.GetValueOrDefault("43")));
                    break;
                case "r":
                    done = _operations.Find(x => !x.Cancelled && x.Session.ToString() == fields.GetValueOrDefault("18"));
                    break;
                case "T":
                    return [("00", session.ToString()), ("03", operation), ("06", "00"), ("50", TerminalId), ("66", TerminalId)];
                case "L":
                    _operations.Clear();
                    return [("00", session.ToString()), ("03", operation), ("06", "00")];
            }

            if (done is null)
                return [("00", session.ToString()), ("03", operation), ("06", "12")];
            if (operation is "C" or "r")
                done.Cancelled = true;
            // The card number, card type and merchant in every approved answer are fixed values,
            // the same for every operation, whereas a real terminal reports the card actually
            // used.
            return
            [
                ("00", session.ToString()), ("01", "516875******1234"), ("03", operation), ("04", "MASTERCARD"),
                ("05", operation is "C" or "r" ? done.Amount : amount), ("06", "00"), ("07", $"A{done.Cheque}"),
                ("17", done.Cheque), ("43", done.Rrn), ("50", TerminalId), ("51", "MERCHANT01"), ("52", "980"),
                ("59", DateTime.Now.ToString("yyyyMMddHHmmss")),
            ];
        }
    }

    private Operation Add(int session, string amount, bool refund)
    {
        var number = _operations.Count + 1;
        var operation = new Operation(session, number.ToString("D6"), $"{DateTime.Now:yyMMdd}{number:D6}", amount) { Refund = refund };
        _operations.Add(operation);
        return operation;
    }

    private static async Task<byte[]> ReadFrameAsync(Stream stream, CancellationToken cancellationToken)
    {
        var head = new byte[2];
        await stream.ReadExactlyAsync(head, cancellationToken);
        var frame = new byte[(head[0] << 8) | head[1]];
        await stream.ReadExactlyAsync(frame, cancellationToken);
        return frame;
    }

    private static async Task WriteMessageAsync(Stream stream, List<(string Tag, string Value)> fields, CancellationToken cancellationToken)
    {
        var payload = new List<byte> { Stx };
        foreach (var (tag, value) in fields)
        {
            payload.AddRange(Encoding.ASCII.GetBytes($"{tag}={value}"));
            payload.Add(Fs);
        }
        await WriteAsync(stream, [(byte)(payload.Count >> 8), (byte)payload.Count, .. payload], cancellationToken);
    }

    private static async Task WriteAsync(Stream stream, byte[] bytes, CancellationToken cancellationToken)
    {
        await stream.WriteAsync(bytes, cancellationToken);
        await stream.FlushAsync(cancellationToken);
    }
}
