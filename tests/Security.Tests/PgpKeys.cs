/*
 * Makes two RSA OpenPGP key pairs once for all tests and writes their public keys as ring bytes
 * for the library. It then decrypts the library's output with BouncyCastle, recording armor,
 * compression, integrity protection, cipher, recipient count, file name and data. Decrypt expects
 * an encrypted-data list first, then at most one compressed layer, then literal data.
 */
using System;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace Security.Tests
{
    /// <summary>
    /// OpenPGP keys made by the tests, and the decryption that reads back what the library wrote.
    /// </summary>
    internal static class PgpKeys
    {
        internal static readonly PgpKeyPair First = Create();
        internal static readonly PgpKeyPair Second = Create();

        private static PgpKeyPair Create()
        {
            var generator = new RsaKeyPairGenerator();
            // Each key is 1024 bits with exponent 65537, and 12 is the certainty for the prime
            // tests.
            generator.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(65537), new SecureRandom(), 1024, 12));
            return new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, generator.GenerateKeyPair(), DateTime.UtcNow);
        }

        /// <summary>
        /// A binary public key ring bundle that holds the keys given.
        /// </summary>
        internal static byte[] Ring(params PgpKeyPair[] keys)
        {
            // Concatenates each key's encoded public key, in the order the arguments are given.
            return keys.SelectMany(key => key.PublicKey.GetEncoded()).ToArray();
        }

        internal class Message
        {
            internal bool Armored;
            internal bool Compressed;
            internal bool IntegrityProtected;
            internal int Recipients;
            internal SymmetricKeyAlgorithmTag Cipher;
            internal string FileName;
            internal byte[] Data;
        }

        /// <summary>
        /// Decrypts a message with the secret key given, and reports how it was built.
        /// </summary>
        internal static Message Decrypt(byte[] encrypted, PgpKeyPair key)
        {
            var message = new Message();
            // GetDecoderStream returns an ArmoredInputStream when the bytes are armored, which the
            // next line relies on.
            Stream input = PgpUtilities.GetDecoderStream(new MemoryStream(encrypted));
            message.Armored = input is ArmoredInputStream;
            var list = (PgpEncryptedDataList)new PgpObjectFactory(input).NextPgpObject();
            message.Recipients = list.Count;
            // First throws if no entry carries this key's id.
            var data = list.GetEncryptedDataObjects().Cast<PgpPublicKeyEncryptedData>().First(d => d.KeyId == key.KeyId);
            message.IntegrityProtected = data.IsIntegrityProtected();
            message.Cipher = data.GetSymmetricAlgorithm(key.PrivateKey);
            PgpObject inner = new PgpObjectFactory(data.GetDataStream(key.PrivateKey)).NextPgpObject();
            // Only one compression layer is unwrapped.
            if (inner is PgpCompressedData compressed)
            {
                message.Compressed = true;
                inner = new PgpObjectFactory(compressed.GetDataStream()).NextPgpObject();
            }
            var literal = (PgpLiteralData)inner;
            message.FileName = literal.FileName;
            using (var content = new MemoryStream())
            {
                literal.GetInputStream().CopyTo(content);
                message.Data = content.ToArray();
            }
            // Verify runs only after the literal data has been read through, because BouncyCastle
            // needs the whole stream consumed before the integrity check.
            if (message.IntegrityProtected && !data.Verify())
            {
                throw new InvalidDataException("integrity check failed");
            }
            return message;
        }
    }
}
