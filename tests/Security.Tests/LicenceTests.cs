/*
 * Tests the licence pieces separately, with data built in place. The cases cover SignedLicense
 * parsing, its signature check and salt unmasking, the LicenseBlock text round trip,
 * AdministerDate payload reading with UserSettings, and VersionRange bounds. Blob builds a
 * signed-licence byte layout by hand with BitConverter and Join, so these tests fix that layout as
 * well as the behaviour.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using JalraVan.Encryption.Internal.BuildRow;
using JalraVan.Encryption.Internal.ClearDatabase;
using JalraVan.Encryption.Internal.DequeueInt16;
using JalraVan.Encryption.Internal.EndWindow;
using JalraVan.Encryption.Internal.ObserveLong;
using JalraVan.Encryption.Internal.PushAction;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The parts of the licence check, each with data made here. The test's own RSA keys sign
    /// only the test's own blobs and never reach StartInt16.
    /// </summary>
    public class LicenceTests
    {
        /// <summary>
        /// Static, so each key pair is made once per test run and shared; Other serves only as a
        /// key that did not sign.
        /// </summary>
        private static readonly RSACryptoServiceProvider Signer = new RSACryptoServiceProvider(1024);
        private static readonly RSACryptoServiceProvider Other = new RSACryptoServiceProvider(1024);

        /// <summary>
        /// BitConverter uses host byte order, the same order AdministerDate.CypherInteger reads
        /// with.
        /// </summary>
        private static byte[] Int32(int value) => BitConverter.GetBytes(value);

        private static byte[] Join(params byte[][] parts) => parts.SelectMany(part => part).ToArray();

        /// <summary>
        /// A type 0 signed licence with one signature by Signer, laid out as SignedLicense reads it.
        /// </summary>
        private static byte[] Blob(byte[] salt, byte[] body)
        {
            byte[] id = Encoding.UTF8.GetBytes("licence-1");
            // The region holds the id length, the id, the salt length, the salt and then the body
            // bytes.
            byte[] region = Join(Int32(id.Length), id, Int32(salt.Length), salt, body);
            RSAParameters key = Signer.ExportParameters(false);
            byte[] date = Encoding.UTF8.GetBytes(DateTimeOffset.Now.ToString("o"));
            // The date length takes one byte, so the round-trip date text must stay under 256
            // bytes.
            byte[] signedPart = Join(Int32(key.Modulus.Length), key.Modulus, Int32(key.Exponent.Length), key.Exponent, new[] { (byte)date.Length }, date);
            // The signature covers the region followed by signedPart, hashed with SHA-256, so
            // changing either part breaks it.
            byte[] entry = Join(signedPart, Signer.SignData(Join(region, signedPart), SHA256.Create()));
            // After the region come a signature count of 1 and the single entry, preceded by its
            // length.
            byte[] tail = Join(Int32(region.Length), region, Int32(1), Int32(entry.Length), entry);
            // The length field counts the 12-byte magic, the field itself, the type byte 0 and the
            // tail. With an empty salt and a 7-byte body, the region alone is 4+9+4+7 = 24 bytes.
            return Join(Encoding.ASCII.GetBytes("RASignedBlob"), Int32(12 + 4 + 1 + tail.Length), new byte[] { 0 }, tail);
        }

        [Fact]
        public void SignedLicenseVerifiesWithItsOwnKeyOnly()
        {
            byte[] body = Encoding.UTF8.GetBytes("payload");
            SignedLicense license = SignedLicense.Deserialize(Blob(new byte[0], body));

            SignedLicense.VerificationResult valid = license.CheckWithKeyXml(Signer.ToXmlString(false));
            Assert.True(valid.IsValid);
            Assert.Equal(SignedLicense.VerificationStatus.Valid, valid.Status);
            Assert.NotNull(valid.Signature);
            Assert.Equal("licence-1", license.LicenseId);
            Assert.Equal(body, license.DecodedLicense);

            // A key that did not sign yields KeyNotFound rather than InvalidSignature.
            SignedLicense.VerificationResult unknown = license.CheckWithKeyXml(Other.ToXmlString(false));
            Assert.False(unknown.IsValid);
            Assert.Equal(SignedLicense.VerificationStatus.KeyNotFound, unknown.Status);
        }

        [Fact]
        public void AChangedBodyFailsItsSignature()
        {
            // The index below is 12+4+1+4+4+9+4 = 38, the first body byte. Flipping its low bit
            // changes the signed data while the layout still parses.
            byte[] blob = Blob(new byte[0], Encoding.UTF8.GetBytes("payload"));
            // The body starts after magic, length, type, region length, id length, id and salt length.
            blob[12 + 4 + 1 + 4 + 4 + 9 + 4] ^= 1;

            SignedLicense.VerificationResult result = SignedLicense.Deserialize(blob).CheckWithKeyXml(Signer.ToXmlString(false));
            Assert.False(result.IsValid);
            Assert.Equal(SignedLicense.VerificationStatus.InvalidSignature, result.Status);
            // An invalid result carries no signature.
            Assert.Null(result.Signature);
        }

        [Fact]
        public void BadMagicIsRejected()
        {
            byte[] blob = Blob(new byte[0], new byte[] { 1 });
            blob[0] = (byte)'X';
            Assert.Throws<InvalidDataException>(() => SignedLicense.Deserialize(blob));
        }

        [Fact]
        public void SaltedBodyIsUnmasked()
        {
            SignedLicense license = SignedLicense.Deserialize(Blob(new byte[] { 1, 2 }, new byte[5]));
            // License keeps the stored zeros. Unmasking gives byte i as salt[i % 2] + 3*(i / 2),
            // so i = 4 gives 1+6 = 7.
            Assert.Equal(new byte[5], license.License);
            // Salt bytes 1 and 2, plus 3 for each full pass over the salt.
            Assert.Equal(new byte[] { 1, 2, 4, 5, 7 }, license.DecodedLicense);
            // The signature is checked over the stored, still masked body, so unmasking does not
            // affect it.
            Assert.True(license.CheckWithKeyXml(Signer.ToXmlString(false)).IsValid);
        }

        [Fact]
        public void LicenseBlockDecodesWhatItEncodes()
        {
            var block = new LicenseBlock();
            byte[] data = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
            string text = block.Encode(data, "first\r\nsecond");

            Assert.Equal(data, block.DecodeText(text, out string body, out string comment));
            // The comment comes back with each line ended by Environment.NewLine, the last line
            // included, instead of the CR LF it was given.
            Assert.Equal("first" + Environment.NewLine + "second" + Environment.NewLine, comment);
            // DecodeBytes finds a block inside surrounding text and returns null when there is
            // none.
            Assert.Equal(data, block.DecodeBytes(Encoding.UTF8.GetBytes("before " + text + " after"), null));
            Assert.Null(block.DecodeBytes(Encoding.UTF8.GetBytes("no block here"), null));
        }

        [Fact]
        public void AdministerDateReadsThePayloadAndItsSettings()
        {
            var settings = new UserSettings();
            var period = new ValidityPeriod(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            settings.FirstOption = period;
            settings.SecondOption = new VersionRange(1, 0, 2, 0);
            settings.SetCustomString(NegotiateGrid.ArrangeCustomer(), Signer.ToXmlString(false));
            byte[] xml;
            using (var stream = new MemoryStream())
            {
                settings.Save(stream);
                xml = stream.ToArray();
            }

            // The header holds 3, 7 and the XML length, followed by two extra 0xFF bytes past the
            // XML. The length keeps those bytes out of the settings that are read.
            AdministerDate payload = AdministerDate.CypherInteger(Join(Int32(3), Int32(7), Int32(xml.Length), xml, new byte[] { 0xFF, 0xFF }));

            Assert.Equal(3, payload.InitiateTime);
            Assert.Equal(7, (int)payload.DestroyDatabase);
            Assert.Equal(xml.Length, payload.ActivateTime);
            Assert.Equal(period.NotBefore, payload.VerifyVariable.Value.NotBefore);
            Assert.Equal(period.NotAfter, payload.VerifyVariable.Value.NotAfter);
            Assert.Equal(1, payload.NegotiateInt32.Value.Minimum.Major);
            Assert.Equal(2, payload.NegotiateInt32.Value.Maximum.Major);
            TypedValue key = payload.NotifyStorage(NegotiateGrid.ArrangeCustomer());
            // A custom string is reported with kind DequeueError and is read back through
            // NullableStringValue.
            Assert.Equal(WaitForSingle.DequeueError, key.Kind);
            Assert.Equal(Signer.ToXmlString(false), ((NullableStringValue)key).Value);
        }

        [Theory]
        [InlineData(1, 4, false)]
        [InlineData(1, 5, true)]
        [InlineData(2, 99, true)]
        [InlineData(3, 2, true)]
        [InlineData(3, 3, false)]
        [InlineData(4, 0, false)]
        public void VersionRangeCountsTheMinorOnlyAtItsBounds(int major, int minor, bool contained)
        {
            // The range runs from 1.5 to 3.2. Major 2 passes with any minor, while the minor
            // counts only at majors 1 and 3, so 1.4 and 3.3 fall outside. Major 4 is past the top.
            Assert.Equal(contained, new VersionRange(1, 5, 3, 2).Contains(major, minor));
        }
    }
}
