using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using JalraVan.Encryption.Internal.ClearDatabase;
using System.Text;

namespace JalraVan.Encryption.Internal.PushAction
{
    /// <summary>
    /// Provides the methods to convert string to hexadecimal and to dump bytes in HEX format.
    /// </summary>
    internal static class HexExtensions
    {
        /// <summary>
        /// Converts the text in <paramref name="hexString"/> from HEX format to bytes.
        /// </summary>
        /// <param name="hexString">The hex string.</param>
        /// <returns>Return the new array of bytes.</returns>
        public static byte[] FromHex(this string hexString)
        {
            // Two hex digits make one byte, so "0A1B" (length 4) gives 2 bytes. With an odd
            // length, Substring runs past the end at the last single character and throws
            // ArgumentOutOfRangeException. A null string throws when Length is read.
            var data = new byte[hexString.Length / 2];

            for (var i = 0; i < hexString.Length; i += 2)
            {
                // HexNumber with InvariantCulture accepts upper- and lower-case digits. Any pair
                // that is not hex throws FormatException.
                data[i / 2] = byte.Parse(hexString.Substring(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return data;
        }

        /// <summary>
        /// Converts the <paramref name="sourceData"/> from bytes to HEX format text.
        /// </summary>
        /// <param name="sourceData">The source array of bytes.</param>
        /// <returns>Return the string in HEX format representing the <paramref name="sourceData"/>.</returns>
        public static string ToHex(this byte[] sourceData)
        {
            // Reserves two characters per input byte, so an empty array gives an empty string.
            var hex = new StringBuilder(sourceData.Length * 2);

            foreach (var data in sourceData)
            {
                hex.Append(data.ToString(NegotiateGrid.PrepareTime(), CultureInfo.InvariantCulture));
            }

            return hex.ToString();
        }

        /// <summary>
        /// Call the action for each line (16 byte) with values presented in HEX format and ASCII chars.
        /// </summary>
        /// <param name="stream">Stream of bytes to present.</param>
        /// <param name="lineAction">Action to perform with the line of HEX, <see cref="Action{T}"/> where T: string.</param>
        /// <param name="linePrefix">Offset added to the position shown at the start of each line.</param>
        /// <param name="limit">Limit the amount of bytes to show, <see cref="Nullable{Int32}"/>.</param>
        /// <param name="lineLength">HEX line length.</param>
        /// <returns>Returns <see langword="true"/> if bytes are limited and lines are left.</returns>
        public static bool DumpHex(IEnumerable<byte> stream, Action<string> lineAction, int linePrefix = 0, int? limit = null, int lineLength = 16)
        {
            // The builders stay null until the first byte arrives. An empty stream therefore never
            // calls lineAction and returns false.
            StringBuilder prefix = null, hex = null, ascii = null;
            var offset = 0;
            var i = 0;

            // Maps each byte to the one-character string it decodes to under Encoding.Default,
            // which is the system ANSI code page on .NET Framework.
            var characters = Enumerable.Range(0, 256).ToDictionary(n => (byte)n, n => Encoding.Default.GetString(new[] { (byte)n }));

            int quotient, remainder;
            // The line is split into groups of 8 bytes. lineLength 16 gives 2 full groups; 20
            // gives 3 groups, and the last holds 4 bytes.
            quotient = Math.DivRem(lineLength, 8, out remainder);
            var groupCount = remainder == 0 ? quotient : quotient + 1;

            var lastGroupLength = lineLength - (groupCount - 1) * 8;

            // Capacity is two digits per byte, one space between bytes inside a group, and room
            // for two characters per gap between groups. For 16 bytes: 32 + 7 + 7 + 2 = 48.
            var hexCapacity = lineLength * 2 + ((groupCount - 1) * 7 + (lastGroupLength - 1)) +
                              (groupCount - 1) * 2;
            // One character per byte plus one separator per group gap, so 16 bytes gives 17.
            var asciiCapacity = lineLength + (groupCount - 1);

            var stop = false;

            foreach (var b in stream)
            {
                // The limit is checked before the byte is used. stop becomes true only when a byte
                // exists beyond the limit, so a stream of exactly limit bytes returns false.
                if (limit != null && offset >= limit)
                {
                    stop = true;
                    break;
                }

                // A line is emitted only when the next one begins, so every emitted line here is
                // full.
                if (offset % lineLength == 0)
                {
                    if (offset != 0)
                    {
                        lineAction.Invoke(string.Format(NegotiateGrid.PopFunc(), prefix, hex, ascii));
                    }

                    if (offset == 0)
                    {
                        prefix = new StringBuilder(8);
                        hex = new StringBuilder(hexCapacity);
                        ascii = new StringBuilder(asciiCapacity);
                    }
                    else
                    {
                        prefix.Clear();
                        hex.Clear();
                        ascii.Clear();
                    }

                    // The position is the absolute byte count plus linePrefix. With linePrefix
                    // 256, the second 16-byte line shows 272.
                    prefix.Append((offset + linePrefix).ToString(NegotiateGrid.DocumentSHA1(), CultureInfo.InvariantCulture));

                    i = 0;
                }

                // Before each group of 8 after the first, both columns get their group separator.
                if (i != 0 && i % 8 == 0)
                {
                    hex.Append(NegotiateGrid.SendTime());
                    ascii.Append(NegotiateGrid.StopParameter());
                }

                hex.Append(b.ToString(NegotiateGrid.ReadResponse(), CultureInfo.InvariantCulture));
                ascii.Append(b < 32 || b == 127 ? NegotiateGrid.ObserveError() : characters[b]);

                // No space is added after the last byte of a line or of a group, because a
                // separator or the line end follows there.
                if (i != lineLength - 1 && i % 8 != 7)
                {
                    hex.Append(' ');
                }

                offset++;
                i++;
            }

            var bytesPrinted = offset;

            if (prefix != null)
            {
                // Pads a partial last line so its columns line up with full lines. Each missing
                // byte gets a filler in the hex column, a space in the ASCII column, and the same
                // group separators.
                if (bytesPrinted % lineLength != 0)
                {
                    for (var j = bytesPrinted % lineLength; j < lineLength; j++)
                    {
                        if (i != 0 && i % 8 == 0)
                        {
                            hex.Append(NegotiateGrid.SendTime());
                            ascii.Append(NegotiateGrid.StopParameter());
                        }

                        hex.Append(NegotiateGrid.SendTime());
                        ascii.Append(' ');

                        if (i != lineLength - 1 && i % 8 != 7)
                        {
                            hex.Append(' ');
                        }

                        i++;
                    }
                }

                // Emits the last line, full or padded, which the loop never emits itself.
                lineAction.Invoke(string.Format(NegotiateGrid.PopFunc(), prefix, hex, ascii));
            }

            // true only when the limit cut the stream short.
            return stop;
        }
    }
}
