using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Bcpg.OpenPgp;
using JalraVan.Encryption.Internal.ClearDatabase;

namespace JalraVan.Encryption.Internal.ObserveLong
{
    /// <summary>
    /// Names the source of recipient keys and the key ids to take from it. FinalizeActivation only
    /// checks the inputs; RemoveString loads the keys and throws if one is missing or cannot
    /// encrypt.
    /// </summary>
    internal abstract class InterpretQuery
    {
        /// <summary>
        /// Fluent list of key ids. Each call appends one id and returns the same builder.
        /// </summary>
        public interface EnsureCustomer
        {
            EnsureCustomer DecypherRow(long keyId);

            EnsureCustomer ConfirmTime(ulong keyId);
        }

        public abstract bool FinalizeActivation();

        public abstract List<PgpPublicKey> RemoveString();

        /// <summary>
        /// Only nested classes can derive, so the static factories are the only way to create
        /// sources.
        /// </summary>
        private InterpretQuery()
        {
        }

        public static InterpretQuery CommentFunction(string file, long key)
        {
            return new InitiateConfiguration(file, new[] { key });
        }

        /// <summary>
        /// A null builder leaves the id list empty, so FinalizeActivation returns false.
        /// </summary>
        public static InterpretQuery CertifyInt16(string file, Action<InterpretQuery.EnsureCustomer> builder)
        {
            var keys = new List<long>();

            if (builder != null)
            {
                builder.Invoke(new AdministerMethod(keys));
            }

            return new InitiateConfiguration(file, keys);
        }

        public static InterpretQuery CommentDialog(string encoded, long key)
        {
            return new EncryptConsole(encoded, new[] { key });
        }

        public static InterpretQuery CertifyDateTimeOffset(string encoded, Action<InterpretQuery.EnsureCustomer> builder)
        {
            var keys = new List<long>();

            if (builder != null)
            {
                builder.Invoke(new AdministerMethod(keys));
            }

            return new EncryptConsole(encoded, keys);
        }

        public static InterpretQuery DestroyFunc(byte[] content, long key)
        {
            return new FinalizeDate(content, new[] { key });
        }

        public static InterpretQuery DecypherDate(byte[] content, Action<InterpretQuery.EnsureCustomer> builder)
        {
            var keys = new List<long>();

            if (builder != null)
            {
                builder.Invoke(new AdministerMethod(keys));
            }

            return new FinalizeDate(content, keys);
        }

        /// <summary>
        /// Each source is checked and loaded in array order. An empty array passes
        /// FinalizeActivation, since All over nothing is true, and yields no keys.
        /// </summary>
        public static InterpretQuery InterpretStorage(InterpretQuery[] queries)
        {
            return new SignQueue(queries);
        }

        #region Nested classes

        private class AdministerMethod : EnsureCustomer
        {
            private readonly List<long> keys;

            public AdministerMethod(List<long> keys)
            {
                this.keys = keys;
            }

            public EnsureCustomer DecypherRow(long key)
            {
                this.keys.Add(key);

                return this;
            }

            public EnsureCustomer ConfirmTime(ulong key)
            {
                // In an unchecked context the cast keeps the bit pattern, so ids above
                // long.MaxValue become negative longs, the form BouncyCastle key ids take.
                this.keys.Add((long)key);

                return this;
            }
        }

        private abstract class CommentStream : InterpretQuery
        {

            protected List<PgpPublicKey> InitiateControl(Stream keysStream, IList<long> keys)
            {
                var keysInfo = new List<PgpPublicKey>();

                // GetDecoderStream detects ASCII armor and strips it, so both armored and binary
                // key rings are accepted.
                using (var inputStream = PgpUtilities.GetDecoderStream(keysStream))
                {
                    var keyRingBundle = new PgpPublicKeyRingBundle(inputStream);

                    // Keys come back in the order of the requested ids. A repeated id adds the
                    // same key twice.
                    foreach (var key in keys)
                    {
                        var publicKey = keyRingBundle.GetPublicKey(key);

                        if (publicKey == null)
                        {
                            throw new ArgumentException(NegotiateGrid.CreateFunction() + key.ToString(NegotiateGrid.StartMethod()) + NegotiateGrid.StartSource());
                        }

                        // A key that cannot encrypt fails with the same message as a missing one.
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

        private class InitiateConfiguration : CommentStream
        {
            private readonly string file;
            private readonly IList<long> keys;

            public InitiateConfiguration(string file, IList<long> keys)
            {
                this.file = file;
                this.keys = keys;
            }

            public override bool FinalizeActivation()
            {
                if (string.IsNullOrEmpty(this.file))
                {
                    return false;
                }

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

            public override List<PgpPublicKey> RemoveString()
            {
                // FileShare.Read lets others read the file at the same time but not write it while
                // it is open.
                using (var fileStream = new FileStream(this.file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return this.InitiateControl(fileStream, this.keys);
                }
            }
        }

        private class EncryptConsole : CommentStream
        {
            private readonly string encoded;
            private readonly IList<long> keys;

            public EncryptConsole(string encoded, IList<long> keys)
            {
                this.encoded = encoded;
                this.keys = keys;
            }

            public override bool FinalizeActivation()
            {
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

            public override List<PgpPublicKey> RemoveString()
            {
                // FinalizeActivation does not check the base64. Malformed text fails only here,
                // with FormatException.
                using (var fileStream = new MemoryStream(Convert.FromBase64String(this.encoded)))
                {
                    return this.InitiateControl(fileStream, this.keys);
                }
            }
        }

        private class FinalizeDate : CommentStream
        {
            private readonly byte[] content;
            private readonly IList<long> keys;

            public FinalizeDate(byte[] content, IList<long> keys)
            {
                this.content = content;
                this.keys = keys;
            }

            public override bool FinalizeActivation()
            {
                if (this.content == null)
                {
                    return false;
                }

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

            public override List<PgpPublicKey> RemoveString()
            {
                // The MemoryStream wraps the caller's array without copying it, and disposing the
                // stream leaves the array unchanged.
                using (var fileStream = new MemoryStream(this.content))
                {
                    return this.InitiateControl(fileStream, this.keys);
                }
            }
        }

        private class SignQueue : CommentStream
        {
            private readonly InterpretQuery[] queries;

            public SignQueue(InterpretQuery[] queries)
            {
                this.queries = queries;
            }

            public override bool FinalizeActivation()
            {
                // Stops at the first source that fails. A null array throws ArgumentNullException.
                return this.queries.All(q => q.FinalizeActivation());
            }

            public override List<PgpPublicKey> RemoveString()
            {
                var keys = new List<PgpPublicKey>();

                foreach (var query in this.queries)
                {
                    // Keys are concatenated in source order, and duplicates across sources are
                    // kept.
                    keys.AddRange(query.RemoveString());
                }

                return keys;
            }
        }
        #endregion
    }
}
