/*
 * Drives the COM entry point the way a host does, with no callback, and checks each command's
 * result. The cases are the version text, an RSA round trip, null on bad key XML or an unknown
 * command, and refusal of the PGP commands by the licence check.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using JalraVan.Encryption.Com;
using JalraVan.Encryption.Internal.ClearDatabase;
using JalraVan.Encryption.Internal.EndWindow;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Each job through JalraVanEncryptionCom as a host calls it, with a null callback.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// xUnit builds a new test-class instance for each test, so each test gets its own library
        /// object.
        /// </summary>
        private readonly ArrangeWindow com = new JalraVanEncryptionCom();

        /// <summary>
        /// An RSA public key just large enough for the licence check's 256-byte challenge, so
        /// that the check reaches the callback before it refuses.
        /// </summary>
        private static readonly Lazy<string> ActivationKey = new Lazy<string>(() =>
        {
            var generator = new RsaKeyPairGenerator();
            // 2304 bits gives a 288-byte modulus, and 12 is the certainty used in prime
            // generation. The Lazy makes the key once, on first use, and every test that reads
            // Value reuses it.
            generator.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(65537), new SecureRandom(), 2304, 12));
            var key = (RsaKeyParameters)generator.GenerateKeyPair().Public;
            // ToByteArrayUnsigned drops the sign byte that BigInteger would otherwise add, so the
            // base64 fields hold the unsigned big-endian form that RSAKeyValue XML uses.
            return "<RSAKeyValue><Modulus>" + Convert.ToBase64String(key.Modulus.ToByteArrayUnsigned()) + "</Modulus><Exponent>"
                + Convert.ToBase64String(key.Exponent.ToByteArrayUnsigned()) + "</Exponent></RSAKeyValue>";
        });

        private byte[] Call(int command, byte[] input, byte[] keyData, long keyId = 0)
        {
            byte[] result = com.IntroduceSubroutine(command, input, keyData, keyId, out byte[] output, null);
            // Every command is expected to leave the second result null.
            Assert.Null(output);
            return result;
        }

        [Fact]
        public void VersionTextHoldsTheVersion()
        {
            Assert.Contains("1.2", Encoding.UTF8.GetString(Call(0, null, null)));
        }

        [Fact]
        public void RsaEncryptThenDecryptGivesTheDataBack()
        {
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                byte[] data = Encoding.UTF8.GetBytes("secret");
                // Command 5 takes the public key XML as input and the plain data as key data.
                // Command 6 takes the private key XML and the encrypted bytes.
                byte[] encrypted = Call(5, Encoding.UTF8.GetBytes(rsa.ToXmlString(false)), data);

                Assert.NotNull(encrypted);
                Assert.NotEqual(data, encrypted);
                Assert.Equal(data, Call(6, Encoding.UTF8.GetBytes(rsa.ToXmlString(true)), encrypted));
            }
        }

        [Fact]
        public void BrokenKeyXmlGivesNull()
        {
            // Truncated key XML must come back as null rather than as an exception.
            Assert.Null(Call(5, Encoding.UTF8.GetBytes("<RSAKeyValue><Modulus>"), new byte[] { 1, 2, 3 }));
        }

        [Theory]
        [InlineData(10)]
        [InlineData(11)]
        public void PgpCommandsAreRefusedByTheLicenceCheck(int command)
        {
            // Command 1 gets the generated key XML first and returns null.
            Assert.Null(Call(1, Encoding.UTF8.GetBytes(ActivationKey.Value), null));
            // Command 10 takes the bare ring, while command 11 takes the descriptor that wraps the
            // ring and the key id.
            byte[] keyData = command == 10 ? PgpKeys.Ring(PgpKeys.First) : Descriptor(PgpKeys.Ring(PgpKeys.First), PgpKeys.First.KeyId);

            // Assert.Throws matches the exact type, so a subclass of Exception would fail this
            // test.
            var refusal = Assert.Throws<Exception>(() => Call(command, Encoding.UTF8.GetBytes("data"), keyData, PgpKeys.First.KeyId));
            Assert.Equal(NegotiateGrid.NotifyGrid(), refusal.Message);
        }

        [Fact]
        public void UnknownCommandGivesNull()
        {
            Assert.Null(Call(7, new byte[] { 1 }, new byte[] { 2 }, 3));
        }

        /// <summary>
        /// A well-formed descriptor for command 11, laid out as EncryptFromDescriptor reads it.
        /// </summary>
        private static byte[] Descriptor(byte[] ring, long keyId)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // BinaryWriter writes each int and long little-endian; the first and last int32
                // are fixed values, kept exactly as given.
                writer.Write(1883189706);
                writer.Write(1);
                writer.Write(ring.Length);
                writer.Write(ring);
                writer.Write(1);
                writer.Write(keyId);
                writer.Write(new DateTime(2026, 1, 2).Ticks);
                byte[] name = Encoding.UTF8.GetBytes("a.txt");
                writer.Write(name.Length);
                writer.Write(name);
                // Three bytes, each set to 1, follow the file name.
                writer.Write(new byte[] { 1, 1, 1 });
                writer.Write(0);
                writer.Write(1781015375);
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
