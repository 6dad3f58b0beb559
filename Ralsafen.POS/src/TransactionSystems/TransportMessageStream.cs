using System;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using System.Linq;

namespace Ralsafen.POS.TransactionSystems
{
    /// <summary>
    /// Используйте только Dispose или using, так как класс имеет внутреннее состояние в связи с чем нет смысла переиспользовать его
    /// </summary>
    public class TransportMessageStream : Stream
    {
        private readonly MemoryStream _innerStream;

        /// <summary>
        /// ссылка в смещении. Она необходимаь для возможности <see cref="Seek"/> работать. Извне её использовать сокрывать - не надо
        /// </summary>
        private long _position;

        public override bool CanRead => _innerStream.CanRead;

        /// <summary>
        /// не поддерживается, потому что ни зачем не нужно
        /// </summary>
        public override bool CanSeek => false;

        public override bool CanWrite => _innerStream.CanWrite;

        /// <summary>
        /// Length counts the two-byte length prefix that Read emits ahead of the buffered payload,
        /// e.g. 10 written bytes read back as 12.
        /// </summary>
        public override long Length => _innerStream.Length + 2;

        public override long Position
        {
            // Position runs 0..1 while inside the prefix and 2 + payload offset after it, so the
            // prefix is part of the stream's address space.
            get => _innerStream.Position + _position;
            set
            {
                // A value below 2 points into the prefix, so the payload is rewound to its start;
                // 5 maps to payload offset 3.
                _innerStream.Position = Math.Max(value - 2, 0);
                _position = (value < 2) ? value : 2;
            }
        }

        public TransportMessageStream()
        {
            _innerStream = new MemoryStream();
        }

        public void Write(string value)
        {
            // ASCII encoding turns any non-ASCII character into '?', so values must be ASCII to
            // survive.
            Write(Encoding.ASCII.GetBytes(value));
        }

        public void Write(string key, string value, bool writeFieldSeparator)
        {
            Write(Encoding.ASCII.GetBytes(key));
            WriteByte((byte)'=');
            Write(Encoding.ASCII.GetBytes(value));
            if (writeFieldSeparator)
            {
                // FS ends the field so several key=value pairs can follow one another in one
                // message.
                WriteByte((byte)Symbols.FS);
            }
        }

        public override void Flush()
        {
            _innerStream.Flush();
        }

        /// <summary>
        /// Количество валидных байт для чтения. Если равно 0 то в потоке ничего нет для чтения
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (Position < 2)
            {
                // The prefix is the payload length in two bytes, high byte first, taken from the
                // little-endian BitConverter output; a payload of 300 bytes gives 0x01 0x2C. Only
                // the low 16 bits of the length are sent.
                var bytes = BitConverter.GetBytes(_innerStream.Length);
                buffer[offset] = bytes[1];
                buffer[offset + 1] = bytes[0];
                _position = 2;
                // The caller's count must be at least 2, since the prefix is written
                // unconditionally and the payload read gets count - 2 bytes.
                return _innerStream.Read(buffer, offset + 2, count - 2) + 2;
            }

            // Returns 0 once the payload is exhausted, which callers treat as end of message.
            return _innerStream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (origin != SeekOrigin.Begin)
            {
                throw new NotSupportedException();
            }

            // Only SeekOrigin.Begin is accepted; the offset is split into a prefix part (at most
            // 2) and a payload part.
            var val = Math.Max(0, offset - 2);
            _position = Math.Min(offset, 2);
            return _innerStream.Seek(val, origin);
        }

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Writes go straight into the payload; the prefix is computed at read time, so all
            // writes should precede the first read.
            _innerStream.Write(buffer, offset, count);
        }

        public override async ValueTask DisposeAsync()
        {
            await _innerStream.DisposeAsync();
            await base.DisposeAsync();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _innerStream.Dispose();
            }

            base.Dispose(disposing);
        }

    }
}
