/*
 * Implements the framing of the terminal protocol over the base transport's Stream. Every frame
 * starts with a two-byte big-endian length that counts the type byte, followed by that type byte;
 * control frames have length 1 and carry only ENQ, ACK or EOT. A transaction runs as follows:
 * BeginTransaction sends the opening frame, waits for ACK and reads the reply, and
 * SendCommandAsync writes a prebuilt frame, waits for ACK, reads and acknowledges the result, then
 * reads EOT. EndTransaction writes EOT, and ProcessUnknownDataAsync drains bytes left between
 * these steps. Each method returns early or throws when the inherited Stream is null.
 */
using System;
using System.Buffers;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Ralsafen.POS.Privat24.Tcp;
using Ralsafen.POS.TransactionSystems.Tcp;

namespace Ralsafen.POS.TransactionSystems
{
    public abstract class TransactionSystemTransportProvider : BaseTransportProvider
    {
        /// <summary>
        /// Discards whatever the base transport reports as waiting. The rented memory is sliced to
        /// BytesToRead because MemoryPool may hand back a larger block. Only a buffer that is
        /// exactly one EOT frame gets a reply, an EOT of its own; any other content, and any
        /// exception, is dropped.
        /// </summary>
        public async ValueTask ProcessUnknownDataAsync(CancellationToken cancellationToken = default)
        {
            if (Stream == null || !DataAvailable) return;
            try
            {
                using var bufferPool = MemoryPool<byte>.Shared.Rent(BytesToRead);
                var buffer = bufferPool.Memory.Slice(0, BytesToRead);
                await Stream.ReadExactlyAsync(buffer, cancellationToken).ConfigureAwait(false);
                var span = buffer.Span;
                if (span.Length == 3 && span[0] == 0x00 && span[1] == 0x01 && span[2] == (byte)TerminalDataTypes.EOT)
                {
                    await EndTransaction(cancellationToken).ConfigureAwait(false);
                }
            }
            catch
            {
                // ignored
            }
        }

        public async ValueTask<bool> EndTransaction(CancellationToken cancellationToken = default)
        {
            if (Stream == null) return false;
            // Control frame: length 1 in two big-endian bytes, then the type byte alone.
            await Stream.WriteAsync(new byte[] { 0x00, 0x01, (byte)TerminalDataTypes.EOT }, cancellationToken).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Writes the opening control frame, requires an ACK within WaitAckAsync's limit, then
        /// reads the terminal's first message, whose session number the terminal class puts into
        /// its command frames.
        /// </summary>
        public async ValueTask<ProtocolResponseMessage?> BeginTransaction(TerminalDataTypes operation,
            CancellationToken cancellationToken = default)
        {
            if (Stream == null) return null;
            await Stream.WriteAsync(new byte[] { 0x00, 0x01, (byte)operation }, cancellationToken)
                .ConfigureAwait(false);
            await WaitAckAsync(cancellationToken).ConfigureAwait(false);
            return await ReadMessageAsync(cancellationToken).ConfigureAwait(false);
        }

        public async ValueTask<ProtocolResponseMessage?>
            BeginTransaction(CancellationToken cancellationToken = default)
        {
            return await BeginTransaction(TerminalDataTypes.ENQ, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Both WaitAck and WaitResult are set by every caller in the terminal class. With a
        /// result, the message is followed by an EOT frame that must be read so it is not left on
        /// the line.
        /// </summary>
        public async ValueTask<ProtocolResponseMessage?> SendCommandAsync(Stream memory, SendCommandOptions options,
            CancellationToken cancellationToken = default)
        {
            if (Stream == null) return null;
            // Copies from the source stream's current position, so a built frame must be
            // positioned at its start.
            await memory.CopyToAsync(Stream, cancellationToken).ConfigureAwait(false);
            if (options.WaitAck)
            {
                await WaitAckAsync(cancellationToken).ConfigureAwait(false);
            }

            // Without WaitResult nothing after the ACK is read, so any result and EOT frames stay
            // on the line for a later read or for ProcessUnknownDataAsync.
            if (!options.WaitResult)
            {
                return null;
            }

            var message = await ReadMessageAsync(cancellationToken).ConfigureAwait(false);
            await WaitEotAsync(cancellationToken).ConfigureAwait(false);
            return message;
        }

        /// <summary>
        /// Reads one data frame under a 150 second limit added to the caller's token. The header's
        /// third byte must be STX; the first two give the length, high byte first, counting the STX
        /// byte. Example: length bytes 0x00, 0x0A give the array {0x0A, 0x00, 0, 0}, which reads as
        /// 10 on a little-endian host, so 10 minus 1 leaves 9 body bytes. The frame is acknowledged
        /// before it is parsed.
        /// </summary>
        private async ValueTask<ProtocolResponseMessage?> ReadMessageAsync(CancellationToken cancellationToken = default)
        {
            if (Stream == null) return null;
            var lenghtBuffer = new byte[3];
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(TimeSpan.FromSeconds(150));
            await WaitDataAsync(cts.Token).ConfigureAwait(false);
            await Stream.ReadExactlyAsync(lenghtBuffer, cts.Token).ConfigureAwait(false);
            if (lenghtBuffer[2] != (byte)TerminalDataTypes.STX)
            {
                throw new InvalidTerminalOperationException();
            }

            int messageLength = BitConverter.ToInt32(new byte[] { lenghtBuffer[1], lenghtBuffer[0], 0x00, 0x00 }) - 1;
            // A length of 1 means STX with no body; such a frame gets no ACK.
            if (messageLength == 0) return null; // в пакеті можуть бути такі, для умовної перевірки зв’язку
            using var bufferPool = MemoryPool<byte>.Shared.Rent(messageLength);
            var buffer = bufferPool.Memory.Slice(0, messageLength);
            await Stream.ReadExactlyAsync(buffer, cts.Token).ConfigureAwait(false);
            // Uses the caller's token, not the 150 second one.
            await WriteAckAsync(cancellationToken).ConfigureAwait(false);
            return MessageReader.Parse<ProtocolResponseMessage>(buffer);
        }

        /// <summary>
        /// Expects a three-byte frame within 5050 ms. Only the third byte is checked, and anything
        /// other than ACK throws InvalidOperationException, which aborts the exchange.
        /// </summary>
        private async ValueTask<bool>
            WaitAckAsync(CancellationToken cancellationToken =
                default)
        {
            if (Stream == null)
            {
                throw new InvalidOperationException();
            }

            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(5050);
            byte[] result = new byte[3];
            await WaitDataAsync(cts.Token).ConfigureAwait(false);
            await Stream.ReadExactlyAsync(result, cts.Token).ConfigureAwait(false);
            if (result[2] != (byte)TerminalDataTypes.ACK)
            {
                throw new InvalidOperationException();
            }

            return true;
        }

        /// <summary>
        /// Unlike the other readers, it has no timeout of its own and does not wait for data first;
        /// it blocks until three bytes arrive or the caller's token fires.
        /// </summary>
        private async ValueTask<bool>
            WaitEotAsync(CancellationToken cancellationToken =
                default)
        {
            if (Stream == null)
            {
                throw new InvalidOperationException();
            }

            byte[] result = new byte[3];
            await Stream.ReadExactlyAsync(result, cancellationToken).ConfigureAwait(false);
            if (result[2] != (byte)TerminalDataTypes.EOT)
            {
                throw new InvalidOperationException();
            }

            return true;
        }

        /// <summary>
        /// Acknowledges a received data frame with a length-1 ACK control frame.
        /// </summary>
        private async ValueTask<bool> WriteAckAsync(CancellationToken cancellationToken = default)
        {
            if (Stream == null) return false;
            await Stream.WriteAsync(new byte[] { 0x00, 0x01, (byte)TerminalDataTypes.ACK }, cancellationToken).ConfigureAwait(false);
            return true;
        }
    }
}
