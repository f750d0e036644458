using System;
using System.IO;
using JalraVan.Encryption.Internal.ObserveLong;

namespace JalraVan.Encryption.Internal.CypherIEnumerable
{
    /// <summary>
    /// Represents base class for messages.
    /// </summary>
    internal abstract class EncodingMessage
    {
        /// <summary>
        /// Gets the file <see cref="Stream"/> to encode.
        /// </summary>
        /// <value>The file <see cref="Stream"/> to encode.</value>
        /// <remarks>The validity of stream will be check by encoder.</remarks>
        public abstract Stream Content { get; }

        /// <summary>
        /// Written as the file name of the literal data packet.
        /// </summary>
        public abstract string FileName { get; }

        /// <summary>
        /// Written as the length of the literal data packet.
        /// </summary>
        public abstract long Length { get; }

        /// <summary>
        /// Written as the modification time of the literal data packet.
        /// </summary>
        public abstract DateTime Modified { get; }

        /// <summary>
        /// Only nested types can derive, so Create is the only way to get an instance.
        /// </summary>
        private EncodingMessage()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EncodingMessage"/> class.
        /// </summary>
        /// <param name="sourceStream">The file stream to encode.</param>
        /// <param name="filename">The filename of stream to encode.</param>
        /// <param name="modified">The date and time of stream encoding.</param>
        /// <returns>The instance of message to encode.</returns>
        public static EncodingMessage Create(Stream sourceStream, string filename, DateTime modified)
        {
            // The stream reference is kept, not copied. The caller owns it and must keep it open
            // and readable until encoding ends.
            return new StreamMessage(sourceStream, filename, modified);
        }

        private class StreamMessage : EncodingMessage
        {
            private readonly Stream _stream;
            private readonly string _filename;
            private readonly DateTime _modified;

            public StreamMessage(Stream stream, string filename, DateTime modified)
            {
                this._stream = stream;
                this._filename = filename;
                this._modified = modified;
            }

            public override Stream Content
            {
                get
                {
                    return this._stream;
                }
            }

            public override long Length
            {
                get
                {
                    // Read on each access, so the stream must support seeking. Length counts the
                    // whole stream while the copy starts at the current position, so the stream
                    // should be at position 0.
                    return this._stream.Length;
                }
            }

            public override string FileName
            {
                get
                {
                    return this._filename;
                }
            }

            public override DateTime Modified
            {
                get
                {
                    return this._modified;
                }
            }
        }
    }
}
