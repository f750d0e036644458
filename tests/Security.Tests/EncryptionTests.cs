/*
 * Calls PgpEncoder.Encode directly and decrypts its output with the test keys through
 * PgpKeys.Decrypt. Each case checks the data, the file name, the recipient count and how the
 * message was wrapped. Key sources come from KeysRingInfo, either one ring with a key id or
 * several rings combined. Options come from EncodingProperties.Default and its With methods. Key
 * setups that fail are checked for the exception type they raise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Org.BouncyCastle.Bcpg;
using JalraVan.Encryption.Internal.CypherIEnumerable;
using JalraVan.Encryption.Internal.ObserveLong;
using JalraVan.Encryption.Internal.PresentSet;
using JalraVan.Encryption.Internal.SignStorage;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The encryption behind the licence check, from PgpEncoder.Encode on, joined as
    /// commands 10 and 11 join it.
    /// </summary>
    public class EncryptionTests
    {
        private static readonly byte[] Plain = Encoding.UTF8.GetBytes("the plain data");

        private static byte[] Encrypt(KeysRingInfo keys, EncodingProperties options)
        {
            using (var input = new MemoryStream(Plain))
            using (var output = new MemoryStream())
            {
                // The file name and timestamp are fixed so that the name read back can be
                // compared.
                PgpEncoder.Encode(EncodingMessage.Create(input, "a.txt", new DateTime(2026, 1, 2)), output, keys, options);
                return output.ToArray();
            }
        }

        [Fact]
        public void OneKeyWithTheDefaultsAsCommandTenRunsIt()
        {
            // One ring holding First, selected by its key id.
            byte[] encrypted = Encrypt(KeysRingInfo.FromBytes(PgpKeys.Ring(PgpKeys.First), PgpKeys.First.KeyId),
                EncodingProperties.Default.WithArmor(true).WithIntegrityCheck(true).WithCompression(true));

            PgpKeys.Message message = PgpKeys.Decrypt(encrypted, PgpKeys.First);
            Assert.Equal(Plain, message.Data);
            Assert.Equal("a.txt", message.FileName);
            Assert.True(message.Armored);
            Assert.True(message.Compressed);
            Assert.True(message.IntegrityProtected);
            // With these options, the session cipher is expected to be AES-256.
            Assert.Equal(SymmetricKeyAlgorithmTag.Aes256, message.Cipher);
        }

        [Theory]
        [InlineData(false, true, true)]
        [InlineData(true, false, true)]
        [InlineData(true, true, false)]
        public void SeveralSourcesAndKeysAsCommandElevenBuildsIt(bool armor, bool integrity, bool compression)
        {
            // First and Second are named in the first source and Second again in the second, so
            // three encrypted-data entries are expected: one per named key, with the duplicate
            // kept.
            KeysRingInfo keys = KeysRingInfo.Combine(new[]
            {
                KeysRingInfo.FromBytes(PgpKeys.Ring(PgpKeys.First, PgpKeys.Second),
                    builder => builder.AddKeyId((ulong)PgpKeys.First.KeyId).AddKeyId((ulong)PgpKeys.Second.KeyId)),
                KeysRingInfo.FromBytes(PgpKeys.Ring(PgpKeys.Second), builder => builder.AddKeyId((ulong)PgpKeys.Second.KeyId)),
            });
            // Each theory row turns off one of armor, integrity and compression, so each setting
            // is seen both on and off.
            EncodingProperties options = EncodingProperties.Default.WithArmor(armor).WithIntegrityCheck(integrity).WithCompression(compression);

            byte[] encrypted = Encrypt(keys, options);

            // Either key alone must open the same message.
            foreach (var key in new[] { PgpKeys.First, PgpKeys.Second })
            {
                PgpKeys.Message message = PgpKeys.Decrypt(encrypted, key);
                Assert.Equal(Plain, message.Data);
                Assert.Equal("a.txt", message.FileName);
                Assert.Equal(3, message.Recipients);
                Assert.Equal(armor, message.Armored);
                Assert.Equal(integrity, message.IntegrityProtected);
                Assert.Equal(compression, message.Compressed);
            }
        }

        [Fact]
        public void ArmorHeadersAreWritten()
        {
            EncodingProperties options = EncodingProperties.Default.WithComment(new Dictionary<string, string> { { "Comment", "made by a test" } });

            // The header can only be found by a plain text search of the raw bytes if the output
            // is ASCII-armored.
            byte[] encrypted = Encrypt(KeysRingInfo.FromBytes(PgpKeys.Ring(PgpKeys.First), PgpKeys.First.KeyId), options);

            Assert.Contains("Comment: made by a test", Encoding.ASCII.GetString(encrypted));
            Assert.Equal(Plain, PgpKeys.Decrypt(encrypted, PgpKeys.First).Data);
        }

        [Fact]
        public void KeyInfoThatFailsItsChecksRaisesKeysException()
        {
            using (var output = new MemoryStream())
            {
                // A null key id fails the key checks and must throw KeysException.
                Assert.Throws<KeysException>(() => PgpEncoder.Encode(EncodingMessage.Create(new MemoryStream(Plain), "a.txt", DateTime.Now),
                    output, KeysRingInfo.FromBytes(PgpKeys.Ring(PgpKeys.First), null), EncodingProperties.Default));
                // Nothing reaches the output stream before that throw.
                Assert.Equal(0, output.Length);
            }
        }

        [Fact]
        public void KeyIdThatTheRingLacksRaisesEncodingException()
        {
            // A key id absent from the ring surfaces as an EncodingException that wraps an
            // ArgumentException.
            var error = Assert.Throws<EncodingException>(() => Encrypt(KeysRingInfo.FromBytes(PgpKeys.Ring(PgpKeys.First), PgpKeys.Second.KeyId), EncodingProperties.Default));
            Assert.IsType<ArgumentException>(error.InnerException);
        }
    }
}
