/*
 * Frames JSON messages over one byte stream, with a zero byte ending each frame. Outgoing raw byte
 * arrays or transaction objects are queued on an unbounded channel, and MessageSenderWriter alone
 * drains that queue onto the stream. Incoming bytes are copied by Writer into a Pipe, cut at zero
 * bytes by Reader, deserialized, and published on MessageChannel; frames that fail to parse are
 * dropped. Start must be given the stream before anything queued is actually sent.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.IO.Pipelines;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Channels;

namespace Ralsafen.POS.Privat24.Tcp;

/// <summary>
/// Each constructor sets exactly one of Buffer or Data and leaves the other null;
/// MessageSenderWriter checks Buffer first.
/// </summary>
public record Privat24Message
{
    public byte[] Buffer { get; }

    public Privat24TransactionMessage Data { get; }

    public Privat24Message(byte[] buffer)
    {
        Buffer = buffer;
    }

    public Privat24Message(Privat24TransactionMessage data)
    {
        Data = data;
    }
}

public class Privat24MessagePipe
{
    /// <summary>
    /// Parsed incoming replies; being unbounded, writes from Reader never wait for a consumer.
    /// </summary>
    private readonly Channel<Privat24TransactionMessageResult> _channel;
    /// <summary>
    /// Outgoing queue with a single consumer, so two frames are never written to the stream at the
    /// same time.
    /// </summary>
    private readonly Channel<Privat24Message> _writerChannel;
    /// <summary>
    /// UTF-8 JSON text never contains a raw zero byte, because JSON escapes control characters
    /// inside strings, so this byte can only mark a frame end.
    /// </summary>
    private const byte delimiter = 0;

    /// <summary>
    /// Null properties are left out when writing, so unset fields and Params are not sent; when
    /// reading, property names must match case-sensitively.
    /// </summary>
    private static readonly JsonSerializerOptions _options = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        PropertyNamingPolicy = null
    };

    public ChannelReader<Privat24TransactionMessageResult> MessageChannel => _channel.Reader;

    public Privat24MessagePipe()
    {
        _channel = Channel.CreateUnbounded<Privat24TransactionMessageResult>();
        _writerChannel = Channel.CreateUnbounded<Privat24Message>();
    }

    /// <summary>
    /// Completes once the message is queued, not once it reaches the stream.
    /// </summary>
    public async ValueTask SendMessageAsync(byte[] bytes, CancellationToken cancellationToken = default)
    {
        await _writerChannel.Writer.WriteAsync(new Privat24Message(bytes), cancellationToken);
    }

    public async ValueTask SendMessageAsync(Privat24TransactionMessage data,
        CancellationToken cancellationToken = default)
    {
        await _writerChannel.Writer.WriteAsync(new Privat24Message(data), cancellationToken);
    }

    /// <summary>
    /// The returned task ends only when all three loops have ended; all of them use the same token.
    /// </summary>
    public Task Start(Stream stream, CancellationToken cancellationToken = default)
    {
        var pipe = new Pipe();

        // Three loops share one stream: Writer copies stream bytes into the pipe, Reader cuts them
        // into frames, MessageSenderWriter writes outgoing messages.
        return Task.WhenAll(
            Reader(pipe.Reader, cancellationToken),
            Writer(pipe.Writer, stream, cancellationToken),
            MessageSenderWriter(stream, cancellationToken)
        );
    }

    private async Task MessageSenderWriter(Stream stream, CancellationToken cancellationToken = default)
    {
        // leaveOpen keeps the stream usable when this writer completes, because Writer is still
        // reading from it.
        var pw = PipeWriter.Create(stream, new StreamPipeWriterOptions(leaveOpen: true));

        try
        {
            await foreach (var message in _writerChannel.Reader.ReadAllAsync(cancellationToken).ConfigureAwait(false))
            {
                if (message?.Buffer is { } buffer)
                {
                    // A 10-byte buffer ending in 0 is copied as is (length 10); a 10-byte buffer
                    // without it gets 11 bytes reserved, with the last byte set to 0.
                    var hasZeroBinary = buffer[^1] == delimiter;
                    var length = hasZeroBinary ? buffer.Length : buffer.Length + 1;
                    var memory = pw.GetMemory(length);
                    buffer.CopyTo(memory.Span);
                    if (!hasZeroBinary)
                    {
                        var span = memory.Span;
                        span[length - 1] = delimiter;
                    }

                    pw.Advance(length);
                }
                else if (message?.Data is { } data)
                {
                    await using var writer = new Utf8JsonWriter(pw);
                    
                    JsonSerializer.Serialize(writer, data, _options);

                    // Commits the JSON bytes to pw, so the terminator written next follows them
                    // directly and both go out in the flush below.
                    await writer.FlushAsync(cancellationToken);

                    var memory = pw.GetMemory(1);
                    var span = memory.Span;
                    span[0] = delimiter;
                    pw.Advance(1);
                }
                else
                {
                    // A message with neither part set is skipped without a flush.
                    continue;
                }

                var result2 = await pw.FlushAsync();

                if (result2.IsCompleted)
                {
                    break;
                }
            }
        }
        finally
        {
            await pw.CompleteAsync();
        }
    }

    /// <summary>
    /// Copies stream bytes into the pipe in chunks of up to 16 KiB, committing a chunk once it holds
    /// a zero byte.
    /// </summary>
    private async Task Writer(PipeWriter writer, Stream stream, CancellationToken cancellationToken = default)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    var memory = writer.GetMemory(1 << 14);
                    var delimiterIndex = 0;
                    var totalLenght = 0;
                    do
                    {
                        // Reads into the part of the block after the bytes already gathered, so a
                        // frame split over several reads stays contiguous.
                        var readLength = await stream.ReadAsync(memory.Slice(totalLenght), cancellationToken);
                        // Zero means end of stream; bytes gathered before it are still committed,
                        // and the next pass returns.
                        if (readLength == 0)
                        {
                            break;
                        }

                        var newMemory = memory.Slice(totalLenght, readLength);

                        // Only the newly read bytes are searched.
                        delimiterIndex = newMemory.Span.LastIndexOf(delimiter);
                        if (delimiterIndex >= 0)
                        {
                            // The whole read is committed; bytes after the last terminator begin
                            // the next frame, which Reader keeps until its terminator arrives.
                            totalLenght += readLength;
                            break;
                        }
                        else if (newMemory.Span.IndexOf("deviceBusy"u8) != -1)
                        {
                            totalLenght += readLength;
                            break;
                        }
                        else
                        {
                            totalLenght += readLength;
                        }
                    } while (delimiterIndex < 0);

                    // Reached only when the first read of a pass hits end of stream.
                    if (totalLenght == 0)
                    {
                        return;
                    }

                    writer.Advance(totalLenght);
                }
                catch (System.Exception)
                {
                    return;
                }

                // Makes the committed bytes visible to Reader; IsCompleted means Reader has
                // completed.
                var result = await writer.FlushAsync();

                if (result.IsCompleted)
                {
                    break;
                }
            }
        }
        finally
        {
            await writer.CompleteAsync();
        }
    }

    private async Task Reader(PipeReader pipeReader, CancellationToken cancellationToken = default)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // The buffer also holds any partial frame left over from the previous pass.
                var result = await pipeReader.ReadAsync(cancellationToken);

                var buffer = result.Buffer;

                try
                {
                    while (ParseMessages(ref buffer, out var payload))
                    {
                        var data = Deserialize(ref payload);
                        // Null for invalid JSON, for a literal null, and for the empty frame
                        // between two adjacent zero bytes.
                        if (data != null)
                        {
                            await _channel.Writer.WriteAsync(data);
                        }
                    }
                }
                finally
                {
                    // Frames parsed so far are consumed, and the leftover tail is marked examined,
                    // so the next ReadAsync waits for new bytes rather than returning the same
                    // partial frame.
                    pipeReader.AdvanceTo(buffer.Start, buffer.End);
                }

                // The writer side has ended; a partial frame still buffered is discarded.
                if (result.IsCompleted)
                {
                    break;
                }
            }
        }
        finally
        {
            await pipeReader.CompleteAsync();
        }
    }

    private Privat24TransactionMessageResult Deserialize(ref ReadOnlySequence<byte> payload)
    {
        // Reads across all pipe segments, so a frame spanning segments needs no copy.
        var reader = new Utf8JsonReader(payload);
        try
        {
            return JsonSerializer.Deserialize<Privat24TransactionMessageResult>(ref reader, _options);
        }
        catch
        {
            return null;
        }
    }

    private bool ParseMessages(ref ReadOnlySequence<byte> buffer, out ReadOnlySequence<byte> payload)
    {
        // For bytes {a}0{b}0{c, with 0 as the zero byte, the first call yields {a}, the second
        // {b}, and the third returns false with {c left for the next read.
        var positionOfDelimiter = buffer.PositionOf(delimiter);
        if (positionOfDelimiter == null)
        {
            payload = default;
            return false;
        }

        // Extract the packet
        payload = buffer.Slice(0, positionOfDelimiter.Value);

        // Skip the packet + the delimiter byte
        buffer = buffer.Slice(buffer.GetPosition(1L, positionOfDelimiter.Value));
        return true;
    }
}

/// <summary>
/// method is written and read as an enum name string; a name that does not match the enum makes
/// deserialization throw, and the pipe drops that frame.
/// </summary>
public class Privat24TransactionMessage
{
    [JsonPropertyName("method")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public Privat24Method Method { get; set; }

    [JsonPropertyName("step")]
    public int Step { get; set; }

    [JsonPropertyName("params")]
    public Privat24MessageData Params { get; set; }
}

public class Privat24TransactionMessageResult : Privat24TransactionMessage
{
    [JsonPropertyName("error")]
    public bool Error { get; set; }

    [JsonPropertyName("errorDescription")]
    public string ErrorDescription { get; set; }

    /// <summary>
    /// Not public, so System.Text.Json neither writes nor reads it.
    /// </summary>
    private DateTimeOffset? EnqueuedAt { get; set; }

    public void Enqueued()
    {
        EnqueuedAt = DateTimeOffset.Now;
    }

    /// <summary>
    /// False when Params is missing.
    /// </summary>
    public bool IsBusy()
    {
        return Params?.IsBusy() ?? false;
    }
}
