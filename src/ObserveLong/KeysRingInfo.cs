/*
 * Factory methods pair a key source (a file path, base64 text or raw bytes) with key ids, given
 * either as one id or gathered by a builder callback into a list, and Combine joins several such
 * infos. Each single-source kind checks its own inputs in IsValid. In LoadKeys it opens a stream
 * over its data and passes it to the shared ReadKeys, which decodes an armored or binary public
 * key ring bundle and looks up each id in turn. The combined kind forwards both calls to its
 * members. PgpEncoder calls IsValid before LoadKeys, and LoadKeys repeats none of those checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Bcpg.OpenPgp;
using JalraVan.Encryption.Internal.ClearDatabase;

namespace JalraVan.Encryption.Internal.ObserveLong
{
    /// <summary>
    /// Names the source of recipient keys and the key ids to take from it. IsValid only
    /// checks the inputs; LoadKeys loads the keys and throws if one is missing or cannot
    /// encrypt.
    /// </summary>
    internal abstract class KeysRingInfo
    {
        /// <summary>
        /// Each call returns the same builder, so chained ids accumulate in call order, duplicates
        /// included.
        /// </summary>
        public interface IKeyIdBuilder
        {
            IKeyIdBuilder AddKeyId(long keyId);

            /// <summary>
            /// Accepts an unsigned id, which KeyIdBuilder casts to long before storing.
            /// </summary>
            IKeyIdBuilder AddKeyId(ulong keyId);
        }

        public abstract bool IsValid();

        public abstract List<PgpPublicKey> LoadKeys();

        /// <summary>
        /// Private, so only the nested types can derive and the static factories are the only way
        /// to get an instance.
        /// </summary>
        private KeysRingInfo()
        {
        }

        /// <summary>
        /// The single id becomes a one-element array, so the key-list checks in IsValid always pass
        /// and only the file checks decide.
        /// </summary>
        public static KeysRingInfo FromFile(string file, long key)
        {
            return new FileKeysRingInfo(file, new[] { key });
        }

        /// <summary>
        /// A null builder leaves the id list empty, so IsValid returns false.
        /// </summary>
        public static KeysRingInfo FromFile(string file, Action<KeysRingInfo.IKeyIdBuilder> builder)
        {
            // KeyIdBuilder holds this same list, not a copy, so every id it adds lands in the
            // info's key list.
            var keys = new List<long>();

            if (builder != null)
            {
                builder.Invoke(new KeyIdBuilder(keys));
            }

            return new FileKeysRingInfo(file, keys);
        }

        public static KeysRingInfo FromBase64(string encoded, long key)
        {
            return new Base64KeysRingInfo(encoded, new[] { key });
        }

        public static KeysRingInfo FromBase64(string encoded, Action<KeysRingInfo.IKeyIdBuilder> builder)
        {
            var keys = new List<long>();

            if (builder != null)
            {
                builder.Invoke(new KeyIdBuilder(keys));
            }

            return new Base64KeysRingInfo(encoded, keys);
        }

        public static KeysRingInfo FromBytes(byte[] content, long key)
        {
            return new BytesKeysRingInfo(content, new[] { key });
        }

        public static KeysRingInfo FromBytes(byte[] content, Action<KeysRingInfo.IKeyIdBuilder> builder)
        {
            var keys = new List<long>();

            if (builder != null)
            {
                builder.Invoke(new KeyIdBuilder(keys));
            }

            return new BytesKeysRingInfo(content, keys);
        }

        /// <summary>
        /// Each source is checked and loaded in array order. An empty array passes
        /// IsValid, since All over nothing is true, and yields no keys.
        /// </summary>
        public static KeysRingInfo Combine(KeysRingInfo[] sources)
        {
            return new CombinedKeysRingInfo(sources);
        }

        #region Nested classes

        private class KeyIdBuilder : IKeyIdBuilder
        {
            private readonly List<long> keys;

            public KeyIdBuilder(List<long> keys)
            {
                this.keys = keys;
            }

            public IKeyIdBuilder AddKeyId(long key)
            {
                this.keys.Add(key);

                return this;
            }

            public IKeyIdBuilder AddKeyId(ulong key)
            {
                // Outside a checked context the cast keeps the same 64 bits, so 0xFFFFFFFFFFFFFFFF
                // is stored as -1.
                this.keys.Add((long)key);

                return this;
            }
        }

        private abstract class StreamKeysRingInfo : KeysRingInfo
        {

            /// <summary>
            /// Parses the whole bundle first, then resolves ids in the given order; the result
            /// keeps that order and repeats a key whose id is repeated.
            /// </summary>
            protected List<PgpPublicKey> ReadKeys(Stream keysStream, IList<long> keys)
            {
                var keysInfo = new List<PgpPublicKey>();

                using (var inputStream = PgpUtilities.GetDecoderStream(keysStream))
                {
                    var keyRingBundle = new PgpPublicKeyRingBundle(inputStream);

                    foreach (var key in keys)
                    {
                        // GetPublicKey searches every ring in the bundle, subkeys included, and
                        // returns null when no key has this id.
                        var publicKey = keyRingBundle.GetPublicKey(key);

                        if (publicKey == null)
                        {
                            // Both failures build the same message from the id formatted with a
                            // NegotiateGrid pattern, so the text alone does not tell a missing key
                            // from one that cannot encrypt.
                            throw new ArgumentException(NegotiateGrid.CreateFunction() + key.ToString(NegotiateGrid.StartMethod()) + NegotiateGrid.StartSource());
                        }

                        // A key that exists but cannot encrypt is rejected, not skipped, so one
                        // such id fails the whole load.
                        if (!publicKey.IsEncryptionKey)
                        {
                            throw new ArgumentException(NegotiateGrid.CreateFunction() + key.ToString(NegotiateGrid.StartMethod()) + NegotiateGrid.StartSource());
                        }

                        keysInfo.Add(publicKey);
                    }
                }

                return keysInfo;
            }
        }

        private class FileKeysRingInfo : StreamKeysRingInfo
        {
            private readonly string file;
            private readonly IList<long> keys;

            public FileKeysRingInfo(string file, IList<long> keys)
            {
                this.file = file;
                this.keys = keys;
            }

            public override bool IsValid()
            {
                if (string.IsNullOrEmpty(this.file))
                {
                    return false;
                }

                // File.Exists also returns false when the process cannot reach the path, so such a
                // file counts as invalid.
                if (!File.Exists(this.file))
                {
                    return false;
                }

                if (this.keys == null)
                {
                    return false;
                }

                if (this.keys.Count == 0)
                {
                    return false;
                }

                return true;
            }

            public override List<PgpPublicKey> LoadKeys()
            {
                // FileShare.Read lets other readers keep the file open; the stream is closed once
                // ReadKeys returns or throws.
                using (var fileStream = new FileStream(this.file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return this.ReadKeys(fileStream, this.keys);
                }
            }
        }

        private class Base64KeysRingInfo : StreamKeysRingInfo
        {
            private readonly string encoded;
            private readonly IList<long> keys;

            public Base64KeysRingInfo(string encoded, IList<long> keys)
            {
                this.encoded = encoded;
                this.keys = keys;
            }

            public override bool IsValid()
            {
                // Only null or empty text is rejected; whitespace-only text passes and fails later
                // in LoadKeys.
                if (string.IsNullOrEmpty(this.encoded))
                {
                    return false;
                }

                if (this.keys == null)
                {
                    return false;
                }

                if (this.keys.Count == 0)
                {
                    return false;
                }

                return true;
            }

            public override List<PgpPublicKey> LoadKeys()
            {
                // IsValid does not check the base64. Malformed text fails only here,
                // with FormatException.
                using (var fileStream = new MemoryStream(Convert.FromBase64String(this.encoded)))
                {
                    return this.ReadKeys(fileStream, this.keys);
                }
            }
        }

        private class BytesKeysRingInfo : StreamKeysRingInfo
        {
            private readonly byte[] content;
            private readonly IList<long> keys;

            public BytesKeysRingInfo(byte[] content, IList<long> keys)
            {
                this.content = content;
                this.keys = keys;
            }

            public override bool IsValid()
            {
                if (this.content == null)
                {
                    return false;
                }

                // An empty array is rejected like null, the same way the other kinds reject an
                // empty string.
                if (this.content.Length == 0)
                {
                    return false;
                }

                if (this.keys == null)
                {
                    return false;
                }

                if (this.keys.Count == 0)
                {
                    return false;
                }

                return true;
            }

            public override List<PgpPublicKey> LoadKeys()
            {
                // The MemoryStream reads the caller's array in place, so changes made to that
                // array before this call show up in the parsed bundle.
                using (var fileStream = new MemoryStream(this.content))
                {
                    return this.ReadKeys(fileStream, this.keys);
                }
            }
        }

        private class CombinedKeysRingInfo : StreamKeysRingInfo
        {
            private readonly KeysRingInfo[] sources;

            public CombinedKeysRingInfo(KeysRingInfo[] sources)
            {
                this.sources = sources;
            }

            public override bool IsValid()
            {
                // All stops at the first invalid source; a null array throws ArgumentNullException
                // and a null element throws NullReferenceException.
                return this.sources.All(s => s.IsValid());
            }

            public override List<PgpPublicKey> LoadKeys()
            {
                var keys = new List<PgpPublicKey>();

                // Keys are appended source by source, so a key named in two sources appears twice;
                // if a later source throws, keys from earlier sources are not returned.
                foreach (var source in this.sources)
                {
                    keys.AddRange(source.LoadKeys());
                }

                return keys;
            }
        }
        #endregion
    }
}
