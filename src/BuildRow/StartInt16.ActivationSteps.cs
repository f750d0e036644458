/*
 * Builds and checks the byte values an activation exchange uses, all through ephemeral RSA
 * providers. DestroyFile creates a random 256-byte value and returns it with its RSA encryption.
 * DocumentGrid checks that a buffer starts with the MD5 hash of a given input and returns the
 * bytes after it. WaitForParameter reads a signed license and returns its decoded bytes along with
 * a flag for which key accepted it. ReadFunc compares a stored RSA key's modulus and exponent with
 * expected bytes, and ExecuteRsa encrypts or decrypts under a key passed as XML.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using JalraVan.Encryption.Internal.ClearDatabase;
using JalraVan.Encryption.Internal.DequeueInt16;
using JalraVan.Encryption.Internal.EndWindow;
using JalraVan.Encryption.Internal.Message;
using JalraVan.Encryption.Internal.PushAction;

namespace JalraVan.Encryption.Internal.BuildRow {
    internal partial class StartInt16
    {
        private void DestroyFile(
            RSACryptoServiceProvider TranslateOrigin,
            out byte[] EliminateDate,
            out byte[] CypherGrid)
        {
            using (var randomNumberGenerator = RandomNumberGenerator.Create())
            {
                // The caller receives both this plaintext and its ciphertext, so it can later
                // compare a decrypted value against it.
                EliminateDate = new byte[256];
                randomNumberGenerator.GetBytes(EliminateDate);
            }

            // Passing false selects PKCS#1 v1.5 padding, not OAEP.
            CypherGrid = TranslateOrigin.Encrypt(EliminateDate, false);
        }

        private static void TranslateChar(ArrangeWindow EnqueueAction, byte[] SendConfiguration, out byte[] AddRecord)
        {
            // A null argument throws here, before any out value is assigned.
            if (EnqueueAction == null)
                throw new Exception();

            EnqueueAction.IntroduceSubroutine(
                CategorizeResource.ShortDialog,
                SendConfiguration,
                null,
                0L,
                out AddRecord,
                null);
        }

        private static void DocumentGrid(byte[] EnsureDateTimeOffset, byte[] ObserveConsole, out byte[] DesignInt32)
        {
            byte[] sha1Data;
            // MD5 gives a 16-byte hash, so the first 16 bytes of ObserveConsole must match it.
            using (var sha1 = MD5.Create())
                sha1Data = sha1.ComputeHash(EnsureDateTimeOffset);

            // Take returns fewer items when ObserveConsole is shorter than the hash, so a short
            // buffer fails this check and throws.
            if (!sha1Data.SequenceEqual(ObserveConsole.Take(sha1Data.Length)))
                throw new Exception();

            // A buffer holding only the hash is rejected, so the output is never empty.
            if (ObserveConsole.Length == sha1Data.Length)
                throw new Exception();

            // For example, a 20-byte buffer yields the 4 bytes after the hash.
            DesignInt32 = new byte[ObserveConsole.Length - sha1Data.Length];
            Array.Copy(ObserveConsole, sha1Data.Length, DesignInt32, 0, DesignInt32.Length);
        }

        private static void WaitForParameter(
            byte[] RecordStorage,
            out byte[] EvaluateSubroutine,
            out bool StopLicense)
        {
            var symmetricKey = SignedLicense.Deserialize(RecordStorage);

            // The first key to accept the license decides StopLicense: true for
            // DebugConfiguration, false for RecordCache, and a throw if neither accepts it.
            if (symmetricKey.CheckWithKeyXml(DebugConfiguration).IsValid)
            {
                StopLicense = true;
                EvaluateSubroutine = symmetricKey.DecodedLicense;
            }
            else if (symmetricKey.CheckWithKeyXml(RecordCache).IsValid)
            {
                StopLicense = false;
                EvaluateSubroutine = symmetricKey.DecodedLicense;
            }
            else
            {
                throw new Exception(NegotiateGrid.StartDialog());
            }
        }

        private static void ReadFunc(
            AdministerDate DesignDialog,
            byte[] DecypherFunction,
            byte[] CompileSubroutine)
        {
            var ActivateModel = DesignDialog.FinalizeAction;
            var InstallInstance = DesignDialog.NotifyStorage(NegotiateGrid.ArrangeCustomer());

            // The Kind check runs before the cast below, so a null value or one of another kind
            // throws instead of being cast.
            if (
                InstallInstance == null ||
                InstallInstance.Kind != WaitForSingle.DequeueError)
                throw new Exception();

            byte[] AuthenticateRow, AddFile;
            MinimizeMemoryStream(((NullableStringValue)(object) InstallInstance).Value, out AuthenticateRow, out AddFile);

            // Both the modulus and the exponent must match exactly, or the method throws.
            if (!AuthenticateRow.SequenceEqual(DecypherFunction) ||
                !AddFile.SequenceEqual(CompileSubroutine))
                throw new Exception();
        }

        private static void MinimizeMemoryStream(
            string ReadError,
            out byte[] VerifySingle,
            out byte[] ActivateApplication)
        {
            RSACryptoServiceProvider rsaKeyProvider;
            DestroyTimeSpan(ReadError, out rsaKeyProvider, out VerifySingle, out ActivateApplication);
            // Only the key bytes are needed here, so the provider is disposed as soon as they are
            // read.
            rsaKeyProvider.Dispose();
        }

        private static void DestroyTimeSpan(string TranslateMessage,
            out RSACryptoServiceProvider WaitForIEnumerable,
            out byte[] StartSecret,
            out byte[] DebugChar)
        {
            // The ephemeral flag keeps the key out of the machine's key store.
            WaitForIEnumerable =
                new RSACryptoServiceProvider(new CspParameters {Flags = CspProviderFlags.CreateEphemeralKey});

            try
            {
                if (TranslateMessage == null)
                    throw new Exception();

                WaitForIEnumerable.FromXmlString(TranslateMessage);
                // Passing false exports only the public part, the modulus and exponent.
                var rsaParameters = WaitForIEnumerable.ExportParameters(false);
                StartSecret = rsaParameters.Modulus;
                DebugChar = rsaParameters.Exponent;
            }
            catch
            {
                WaitForIEnumerable.Dispose();
                WaitForIEnumerable = null;
                throw;
            }
        }

        public static byte[] ExecuteRsa(
            int command,
            byte[] input,
            byte[] keyData,
            long keyId,
            out byte[] output,
            ArrangeWindow callback)
        {
            output = null;
            RSACryptoServiceProvider rsa = null;

            try
            {
                rsa =
                    new RSACryptoServiceProvider(new CspParameters {Flags = CspProviderFlags.CreateEphemeralKey});
                rsa.PersistKeyInCsp = false;
                // The input bytes are read as UTF-8 text that holds the key as XML.
                rsa.FromXmlString(Encoding.UTF8.GetString(input));

                // Even commands decrypt and odd ones encrypt. For example, 4 decrypts, while 3 and
                // -3 encrypt, since -3 % 2 is -1.
                return command % 2 == 0
                    ? rsa.Decrypt(keyData, false)
                    : rsa.Encrypt(keyData, false);
            }
            catch (Exception)
            {
                // Any failure while parsing or during the RSA call returns null rather than
                // throwing.
                rsa?.Dispose();
                rsa = null;
                return null;
            }
        }
    }
}
