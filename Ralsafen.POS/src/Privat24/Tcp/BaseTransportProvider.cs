/*
 * Base for terminal transports that read replies from a Stream by polling DataAvailable and
 * BytesToRead, which subclasses supply together with their disposal through Dispose(bool).
 * WaitDataAsync polls until data is waiting. ReadUntilAsync calls it before each read and collects
 * chunks into one pooled buffer until a stop byte, a "deviceBusy" marker or a full buffer ends the
 * reply, then returns a copy.
 */
using System;
using System.Buffers;
using System.IO;
using System.IO.Pipelines;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.POS.Privat24.Tcp;

/// <summary>
/// Defaults: 10 ms before the second check, then 25 ms between each later check.
/// </summary>
public readonly record struct WaitDataOptions(int FirstCheckMilliseconds = 10, int DefaultCheckMilliseconds = 25)
{
}

public abstract class BaseTransportProvider : IDisposable
{
    protected abstract Stream? Stream { get; }

    protected abstract bool DataAvailable { get; }

    protected abstract int BytesToRead { get; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }


    /// <summary>
    /// Checks at once, after the first delay, then after each default delay; with the defaults,
    /// data that arrives at 40 ms is seen at the 60 ms check (0, 10, 35, 60). A cancelled token
    /// stops the wait with an exception, either from Task.Delay or from the final check.
    /// </summary>
    protected async ValueTask WaitDataAsync(WaitDataOptions options, CancellationToken cancellationToken = default)
    {
        if (DataAvailable)
            return;
        await Task.Delay(options.FirstCheckMilliseconds, cancellationToken).ConfigureAwait(false);
        if (DataAvailable)
            return;
        while (!DataAvailable && !cancellationToken.IsCancellationRequested)
        {
            await Task.Delay(options.DefaultCheckMilliseconds, cancellationToken).ConfigureAwait(false);
        }
        cancellationToken.ThrowIfCancellationRequested();
    }

    protected async ValueTask WaitDataAsync(CancellationToken cancellationToken)
    {
        await WaitDataAsync(new WaitDataOptions(10, 25), cancellationToken);
    }

    protected readonly record struct ReadUntilOptions(byte StopByte, int BufferLength = 4096)
    {
    }

    protected virtual async ValueTask<byte[]> ReadUntilAsync(ReadUntilOptions options, CancellationToken cancellationToken = default)
    {
        // With no stream there is nothing to read, so an empty array is returned without waiting.
        if (Stream is null)
        {
            return [];
        }

        // The rented memory can be longer than BufferLength, so the loop bounds use Memory.Length;
        // ToArray copies the bytes out before the memory goes back to the pool.
        using var bufferOwner = MemoryPool<byte>.Shared.Rent(options.BufferLength);

        int start = 0, totalLenght = 0;
        int bytesRead = 0;
        do
        {
            await WaitDataAsync(cancellationToken).ConfigureAwait(false);

            
            // Reads at least as many bytes as the transport reports waiting and the space after
            // what was collected before holds. The buffer is not grown; a reply longer than the
            // rented memory runs out of room and is returned as far as it was read.
            bytesRead = await Stream.ReadAtLeastAsync(bufferOwner.Memory.Slice(totalLenght), Math.Min(BytesToRead, bufferOwner.Memory.Length - totalLenght), throwOnEndOfStream: false, cancellationToken: cancellationToken).ConfigureAwait(false);

            var data = bufferOwner.Memory.Slice(totalLenght, bytesRead);

            // Only the chunk just read is searched, and the length stops at the stop byte, so the
            // stop byte and anything after it are dropped: with 10 bytes already held and a 6-byte
            // chunk whose stop byte sits at index 4, the reply is the first 14 bytes.
            start = data.Span.LastIndexOf(options.StopByte);

            if (start >= 0)
            {
                totalLenght += start;
                break;
            }
            // A busy marker ends the read with the whole chunk kept, so the caller can still find
            // the marker in the returned bytes.
            if (data.Span.IndexOf("deviceBusy"u8) != -1)
            {
                totalLenght += bytesRead;
                break;
            }

            totalLenght += bytesRead;
        }
        while (start < 0 && totalLenght < bufferOwner.Memory.Length);
        

        return bufferOwner.Memory.Slice(0, totalLenght).ToArray();
    }
}
