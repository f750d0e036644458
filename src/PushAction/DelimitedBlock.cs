/*
 * Turns bytes into text between a fixed prefix line and suffix line, with optional comment lines
 * and base64 content, and finds and decodes such blocks in strings or byte arrays. Both lookup
 * paths use FindDelimited, which takes the first prefix and the first suffix after it. The text
 * path searches chars; the byte path searches for the delimiters encoded with the given encoding,
 * UTF-8 by default. The body found is passed to ParseBody, which separates comment lines from
 * base64 lines.
 */
using System;
using System.Text;
using JalraVan.Encryption.Internal.CypherIEnumerable;

// ReSharper disable once CheckNamespace
namespace JalraVan.Encryption.Internal.PushAction
{
    /// <summary>
    /// A delimited substring.
    /// </summary>
    internal abstract class DelimitedBlock
    {
        /// <summary>
        /// The prefix.
        /// </summary>
        private readonly string prefix;

        /// <summary>
        /// The suffix.
        /// </summary>
        private readonly string suffix;

        /// <summary>
        /// Initializes a new instance of the <see cref="DelimitedBlock"/> class.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <param name="suffix">The suffix.</param>
        protected DelimitedBlock(
            string prefix,
            string suffix)
        {
            if (prefix == null)
            {
                throw new ArgumentNullException(DebugMessage.EnsureLicense());
            }

            if (suffix == null)
            {
                throw new ArgumentNullException(DebugMessage.ReadDateTime());
            }

            // Empty delimiters are rejected as well as null ones, because the search reads the
            // first and last element of each pattern.
            if (prefix == string.Empty)
            {
                throw new ArgumentException(DebugMessage.EnumerateCache());
            }
            
            if (suffix == string.Empty)
            {
                throw new ArgumentException(DebugMessage.DestroyFunction());
            }

            this.prefix = prefix;
            this.suffix = suffix;
        }

        /// <summary>
        /// Gets the prefix.
        /// </summary>
        internal string Prefix
        {
            get
            {
                return this.prefix;
            }
        }

        /// <summary>
        /// Gets the suffix.
        /// </summary>
        internal string Suffix { get => this.suffix; }

        internal bool ContainsBlock(string text)
        {
            // Discards the match position; only whether a prefix is followed by a suffix matters
            // here.
            return FindDelimited(text.ToCharArray(), this.Prefix.ToCharArray(), this.Suffix.ToCharArray(), out int _, out int _);
        }

        internal bool TryExtract(string text, out string body)
        {
            int start, length;
            char[] chars = text.ToCharArray();
            if (!FindDelimited(chars, this.Prefix.ToCharArray(), this.Suffix.ToCharArray(), out start, out length))
            {
                body = null;
                return false;
            }
            else
            {
                // The body excludes both delimiters and is empty when the suffix directly follows
                // the prefix.
                body = new string(chars, start, length);
                return true;
            }
        }

        internal bool ContainsBlock(byte[] data, Encoding encoding = null)
        {
            return this.TryFind(data, out int _, out int _, encoding);
        }

        internal bool TryFind(
            byte[] data,
            out int start,
            out int length,
            Encoding encoding = null)
        {
            // The delimiters are encoded with the same encoding that is later used to read the
            // body, so start and length are byte offsets into data.
            byte[] prefixBytes = (encoding ?? Encoding.UTF8).GetBytes(this.Prefix);
            byte[] suffixBytes = (encoding ?? Encoding.UTF8).GetBytes(this.Suffix);
            return FindDelimited(data, prefixBytes, suffixBytes, out start, out length);
        }

        internal byte[] DecodeBytes(byte[] data, Encoding encoding = null)
        {
            string body, comment;
            return this.DecodeBytes(data, out body, out comment, encoding);
        }

        internal byte[] DecodeBytes(
            byte[] data,
            out string body,
            out string comment,
            Encoding encoding = null)
        {
            if (!this.TryFind(data, out int start, out int length, encoding))
            {
                body = null;
                comment = null;
                return null;
            }

            // Decodes only the bytes between the delimiters; the rest of data is ignored.
            body = (encoding ?? Encoding.UTF8).GetString(data, start, length);
            return this.ParseBody(body, out comment);
        }

        internal byte[] DecodeText(string text)
        {
            string body, comment;
            return this.DecodeText(text, out body, out comment);
        }

        internal byte[] DecodeText(string text, out string body, out string comment)
        {
            if (!this.TryExtract(text, out body))
            {
                comment = null;
                return null;
            }

            return this.ParseBody(body, out comment);
        }

        private byte[] ParseBody(string body, out string comment)
        {
            if (body == null)
            {
                throw new ArgumentNullException(DebugMessage.EnsureMemoryStream());
            }

            StringBuilder comments = new StringBuilder();
            StringBuilder content = new StringBuilder();

            // Blank lines and both kinds of line break are dropped before lines are classified.
            string[] lines = body.Trim().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string line in lines)
            {
                // An empty trim-character array trims leading whitespace, so indented comment
                // lines are still recognized.
                string trimmed = line.TrimStart(new char[] { });
                if (trimmed.StartsWith(DebugMessage.NegotiateLong(), StringComparison.OrdinalIgnoreCase))
                {
                    // Drops the first nine characters of the comment line and keeps the rest.
                    comments.AppendLine(trimmed.Substring(9));
                }
                else
                {
                    // Content lines keep their whitespace, which Convert.FromBase64String ignores;
                    // content that is not valid base64 throws FormatException.
                    content.AppendLine(line);
                }
            }
            comment = comments.ToString();
            return Convert.FromBase64String(content.ToString());
        }

        private static bool FindDelimited<T>(T[] source, T[] prefix, T[] suffix, out int start, out int length) where T : IEquatable<T>
        {
            int prefixIndex = IndexOf<T>(source, prefix, 0);
            if (prefixIndex == -1)
            {
                start = -1;
                length = 0;
                return false;
            }

            // The suffix search begins after the prefix ends, so a suffix that overlaps the prefix
            // is never matched. Only the first prefix occurrence is tried.
            int suffixIndex = IndexOf<T>(source, suffix, prefixIndex + prefix.Length);
            if (suffixIndex == -1)
            {
                start = -1;
                length = 0;
                return false;
            }

            start = prefixIndex + prefix.Length;
            length = suffixIndex - start;
            return true;
        }

        /// <summary>
        /// Plain scan that compares the first and last pattern elements before the middle ones.
        /// count is the number of start positions that leave room for the whole pattern: a
        /// 10-element source, a 3-element pattern and startIndex 0 give 10 - 0 - 2 = 8 positions, 0
        /// through 7. When count is zero or less, the method returns -1 at once.
        /// </summary>
        private static int IndexOf<T>(T[] source, T[] pattern, int startIndex) where T : IEquatable<T>
        {
            int last = pattern.Length - 1;
            int count = source.Length - startIndex - last;
            int position = startIndex;
            for (int i = 0; i < count; i++)
            {
                if (source[position].Equals(pattern[0]) && source[position + last].Equals(pattern[last]))
                {
                    bool match = true;
                    int index = position + 1;
                    // With a one- or two-element pattern this loop does not run, because the first
                    // and last checks already cover every element.
                    for (int j = 1; j < last; j++)
                    {
                        if (!source[index].Equals(pattern[j]))
                        {
                            match = false;
                            break;
                        }
                        index++;
                    }

                    if (match)
                    {
                        return position;
                    }
                }
                position++;
            }

            return -1;
        }

        internal string Encode(byte[] data, string comment = null)
        {
            return this.Encode(data, 0, data.Length, comment);
        }

        internal string Encode(byte[] data, int offset, int length, string comment = null)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(this.Prefix);

            if (comment != null)
            {
                // Two substrings are replaced before the comment is split on '\n', and each
                // resulting piece is written as its own marker-prefixed line.
                string[] commentLines = comment.Replace(DebugMessage.BuildConsole(), DebugMessage.IntroduceString()).Replace(DebugMessage.DocumentSource(), DebugMessage.IntroduceString()).Split('\n');
                foreach (string commentLine in commentLines)
                {
                    builder.AppendLine(DebugMessage.NegotiateLong() + commentLine);
                }

                // An extra fixed line is written after the comment lines, and only when a comment
                // was given.
                builder.AppendLine(DebugMessage.DequeueDateTimeOffset());
            }

            // InsertLineBreaks wraps the base64 text at 76 characters. The lines are split again
            // and written with AppendLine, so every line in the output uses the same line ending.
            string[] lines = Convert.ToBase64String(data, offset, length, Base64FormattingOptions.InsertLineBreaks).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string line in lines)
            {
                builder.AppendLine(line);
            }

            builder.AppendLine(this.Suffix);

            return builder.ToString();
        }
    }
}
