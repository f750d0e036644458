/*
 * Parses a length-prefixed binary signed-license blob into a license ID, a salt, license bytes and
 * a list of embedded signatures, then checks those signatures with an RSA public key. The private
 * constructor, reached through Deserialize, checks the whole layout at once and throws
 * InvalidDataException on any mismatch, so an instance only exists for a blob that parsed
 * completely. SignatureInfo objects keep only offsets into the owner's RawData copy and copy bytes
 * out when asked. CheckWithKey rebuilds each signature's signed input from the shared signed
 * region plus that signature's own header and returns a VerificationResult, which the Verify
 * methods reduce to a bool.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using JalraVan.Encryption.Internal.BuildRow;
using JalraVan.Encryption.Internal.CypherIEnumerable;
using JalraVan.Encryption.Internal.ObserveLong;

namespace JalraVan.Encryption.Internal.ClearDatabase
{
    /// <summary>
    /// Signed license.
    /// </summary>
    internal class SignedLicense
    {
        /// <summary>
        /// Signed license.
        /// </summary>
        private byte[] rawData;

        /// <summary>
        /// License type.
        /// </summary>
        private int licenseType;

        /// <summary>
        /// License ID.
        /// </summary>
        private string licenseId;

        /// <summary>
        /// License.
        /// </summary>
        private byte[] license;

        /// <summary>
        /// Salt.
        /// </summary>
        private byte[] salt;

        /// <summary>
        /// Copy of License with the salt-based XOR mask removed; it holds the same bytes as License
        /// when there is no salt.
        /// </summary>
        private byte[] decodedLicense;

        /// <summary>
        /// Signatures.
        /// </summary>
        private List<SignatureInfo> signatures;

        /// <summary>
        /// Offset in RawData where the signed region starts, right after its own length field.
        /// After the 12 magic bytes, the 4-byte total length, the 1-byte type and the 4-byte region
        /// length, this is 21.
        /// </summary>
        private readonly int signedDataOffset;

        /// <summary>
        /// Byte count of the signed region, which covers the ID length, ID, salt length, salt and
        /// license; every signature's verified input begins with these bytes.
        /// </summary>
        private readonly int signedDataLength;

        #region LicenseData

        /// <summary>
        /// Gets signed license.
        /// </summary>
        public byte[] RawData
        {
            get { return this.rawData; }
            private set { this.rawData = value; }
        }

        /// <summary>
        /// Gets license type.
        /// </summary>
        public int LicenseType
        {
            get { return this.licenseType; }
            private set { this.licenseType = value; }
        }

        /// <summary>
        /// Gets license ID.
        /// </summary>
        public string LicenseId
        {
            get { return this.licenseId; }
            private set { this.licenseId = value; }
        }

        /// <summary>
        /// Gets license.
        /// </summary>
        public byte[] License
        {
            get { return this.license; }
            private set { this.license = value; }
        }

        /// <summary>
        /// Gets salt.
        /// </summary>
        public byte[] Salt
        {
            get { return this.salt; }
            private set { this.salt = value; }
        }
        
        public byte[] DecodedLicense
        {
            get { return this.decodedLicense; }
            private set { this.decodedLicense = value; }
        }

        /// <summary>
        /// Gets signatures.
        /// </summary>
        public List<SignatureInfo> Signatures
        {
            get
            {
                return this.signatures;
            }

            private set
            {
                this.signatures = value;
            }
        }
        #endregion

        /// <summary>
        /// Returns deserialized signed license.
        /// </summary>
        /// <param name="data">Signed license raw data.</param>
        /// <returns>Deserialized signed license.</returns>
        public static SignedLicense Deserialize(byte[] data)
        {
            // Throws instead of returning null for a malformed blob, because all validation
            // happens in the constructor.
            return new SignedLicense(data);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SignedLicense"/> class.
        /// Creates a new Signed License object using the raw data.
        /// </summary>
        /// <param name="data">The Signed License raw data.</param>
        private SignedLicense(byte[] data)
        {
            int position;
            if (data == null)
            {
                throw new ArgumentNullException(NegotiateGrid.CompleteDate(), NegotiateGrid.DestroyVariable());
            }

            // 17 is the smallest prefix the parser reads before the bounds checks take over: 12
            // magic bytes, a 4-byte total length and a 1-byte license type.
            if (data.Length < 17)
            {
                throw new InvalidDataException(NegotiateGrid.InterpretDatabase());
            }

            // Works on a private copy, so later changes to the caller's array cannot move the
            // bytes that SignatureInfo offsets point into.
            this.RawData = new byte[data.Length];
            Array.Copy(data, RawData, data.Length);

            // Reads a little-endian 32-bit integer; for example the bytes 0x10 0x01 0x00 0x00 give
            // 16 + 256 = 272. A top byte of 0x80 or more makes the value negative, which is
            // rejected, so every length and count read here is in 0..int.MaxValue.
            Func<int, byte[], int> readInt32 = (offset, buffer) =>
            {
                int value = buffer[offset] + (buffer[offset + 1] << 8) + (buffer[offset + 2] << 16) + (buffer[offset + 3] << 24);
                if (value < 0)
                {
                    throw new InvalidDataException(DebugMessage.StopAction());
                }
                
                return value;
            };

            {
                // Fixed 12-byte sequence that must open the blob. Any stops at the first mismatch,
                // and position ends at 12 when all bytes match.
                byte[] magic = new byte[] { 82, 65, 83, 105, 103, 110, 101, 100, 66, 108, 111, 98 };
                position = 0;
                if (magic.Any(magicByte => magicByte != data[position++]))
                {
                    throw new InvalidDataException(NegotiateGrid.InterpretCache());
                }
            }
            int totalLength = readInt32(position, data);
            position += 4;
            // Bytes in data beyond totalLength are never parsed, but the final position check
            // requires the fields to fill exactly totalLength.
            if (totalLength > data.Length)
            {
                throw new InvalidDataException(NegotiateGrid.RemoveObserver() + totalLength.ToString(CultureInfo.InvariantCulture) + NegotiateGrid.ManageFunc() + data.Length.ToString(CultureInfo.InvariantCulture) + NegotiateGrid.EndDateTimeOffset());
            }

            // checkIndex requires 0 <= index < length, so a field checked with it must be followed
            // by at least one more byte; checkEnd below also allows end == length, for a record
            // that may finish exactly at the end.
            Action<int, int> checkIndex = (index, length) =>
            {
                if (index < 0 || index >= length)
                {
                    throw new InvalidDataException(DebugMessage.DestroyDate());
                }
            };

            Action<int, int> checkEnd = (end, length) =>
            {
                if (end < 0 || end > length)
                {
                    throw new InvalidDataException(DebugMessage.DestroyDate());
                }
            };
            checkIndex(position, totalLength);
            this.LicenseType = data[position];
            position++;

            // Only layout type 0 is parsed; any other type byte goes to the else branch and is
            // rejected with the type in the message.
            if (this.LicenseType == 0)
            {
                checkIndex(position + 4, totalLength);
                signedDataLength = readInt32(position, data);
                position += 4;
                // The signed region starts after its own length field, so that field is not among
                // the verified bytes.
                signedDataOffset = position;

                checkIndex(position + 4, totalLength);
                int idLength = readInt32(position, data);
                position += 4;
                // A zero ID length leaves LicenseId null rather than empty.
                if (idLength > 0)
                {
                    checkIndex(position + idLength, totalLength);
                    this.LicenseId = Encoding.UTF8.GetString(data, position, idLength);
                }

                position += idLength;

                checkIndex(position + 4, totalLength);
                int saltLength = readInt32(position, data);
                position += 4;

                checkIndex(position + saltLength, totalLength);
                // A zero salt length likewise leaves Salt null, which the decoding step below
                // treats as no mask.
                if (saltLength > 0)
                {
                    this.Salt = new byte[saltLength];
                    Array.Copy(data, position, this.Salt, 0, saltLength);
                }

                position += saltLength;

                // The license takes whatever the signed region has left after the ID and salt
                // fields. Example: signedDataLength 50 with a 4-byte ID and an 8-byte salt uses 4
                // + 4 + 4 + 8 = 20 bytes and leaves 30 license bytes. A negative result means the
                // declared region is too short.
                int licenseLength = signedDataLength - (position - signedDataOffset);

                if (licenseLength < 0)
                {
                    throw new InvalidDataException(DebugMessage.BeginResponse());
                }
                checkIndex(position + licenseLength, totalLength);
                this.License = new byte[licenseLength];
                Array.Copy(data, position, this.License, 0, licenseLength);
                position += licenseLength;

                this.DecodedLicense = new byte[licenseLength];
                Array.Copy(License, this.DecodedLicense, licenseLength);

                if (Salt != null && this.Salt.Length != 0)
                {
                    // Each byte is XORed with the salt byte at index modulo the salt length, plus
                    // 3 times the number of full salt cycles already passed, truncated to a byte.
                    // With a 4-byte salt, index 9 uses Salt[1] + 6. Applying the same mask a
                    // second time restores the stored bytes.
                    for (int index = 0; index < licenseLength; index++)
                    {
                        this.DecodedLicense[index] ^= (byte)(this.Salt[index % this.Salt.Length] + (3 * (index / this.Salt.Length)));
                    }
                }

                checkIndex(position + 4, totalLength);
                int signatureCount = readInt32(position, data);
                position += 4;
                // The count only presets the list capacity; each record is still bounds-checked as
                // it is read.
                this.Signatures = new List<SignatureInfo>(signatureCount);

                for (int i = 0; i < signatureCount; i++)
                {
                    checkIndex(position + 4, totalLength);
                    int signatureLength = readInt32(position, data);
                    position += 4;
                    // The whole record must end within totalLength. The checks below are relative
                    // to the record start and keep every inner field inside signatureLength.
                    checkEnd(position + signatureLength, totalLength);

                    // Parse signature
                    int signatureStart = position;
                    checkIndex(position - signatureStart + 4, signatureLength);

                    int modulusLength = readInt32(position, data);
                    position += 4;

                    checkIndex(position - signatureStart + modulusLength, signatureLength);
                    
                    int modulusOffset = position;
                    position += modulusLength;
                    checkIndex(position - signatureStart + 4, signatureLength);

                    int exponentLength = readInt32(position, data);
                    position += 4;
                    checkIndex(position - signatureStart + exponentLength, signatureLength);

                    int exponentOffset = position;
                    position += exponentLength;
                    checkIndex(position - signatureStart + 1, signatureLength);

                    // The date length is one byte, so the date text is at most 255 bytes.
                    byte dateLength = data[position];
                    position += 1;
                    checkIndex(position - signatureStart + dateLength, signatureLength);

                    int dateOffset = position;
                    position += dateLength;

                    // The signed part runs from the record start, which is its modulus length
                    // field, through the date. The signature covers the modulus, exponent and date
                    // but not the value.
                    int signedPartLength = position - signatureStart;
                    int valueOffset = position;
                    // This check leaves at least two bytes for the value, which then takes the
                    // rest of the record.
                    checkIndex(position - signatureStart + 1, signatureLength);
                    int valueLength = signatureLength - (position - signatureStart);
                    position += valueLength;

                    // Only offsets are stored; the bytes are read from RawData when a property is
                    // accessed.
                    SignatureInfo signature = new SignatureInfo(
                        this,
                        modulusOffset,
                        modulusLength,
                        exponentOffset,
                        exponentLength,
                        dateOffset,
                        dateLength,
                        valueOffset,
                        valueLength,
                        signatureStart,
                        signedPartLength);
                    this.Signatures.Add(signature);
                }

                // Every byte up to totalLength must be consumed; leftover bytes inside totalLength
                // reject the blob.
                if (position != totalLength)
                {
                    throw new InvalidDataException(DebugMessage.BeginResponse());
                }
            }
            else
            {
                throw new InvalidDataException(DebugMessage.DesignWindow() + this.LicenseType.ToString(CultureInfo.InvariantCulture) + NegotiateGrid.EndDateTimeOffset());
            }
        }

        /// <summary>
        /// Returns only whether some signature matched the key and verified; CheckWithKeyXml also
        /// gives the status.
        /// </summary>
        internal bool VerifyWithKeyXml(string publicKeyXml)
        {
            return this.CheckWithKeyXml(publicKeyXml).IsValid;
        }

        internal bool VerifyWithKey(RSACryptoServiceProvider publicKey)
        {
            return this.CheckWithKey(publicKey).IsValid;
        }

        /// <summary>
        /// Loads an RSA public key from its XML form and passes it to CheckWithKey. The
        /// ephemeral-key flag gives a temporary key that is released when the provider is closed.
        /// </summary>
        internal VerificationResult CheckWithKeyXml(string publicKeyXml)
        {
            #region Sanity checks
            if (publicKeyXml == null)
            {
                throw new ArgumentNullException(DebugMessage.InterpretSource());
            }
            #endregion

            CspParameters cspParameters = new CspParameters
            {
                Flags = CspProviderFlags.CreateEphemeralKey
            };
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspParameters))
            {
                rsa.FromXmlString(publicKeyXml);
                try
                {
                    return this.CheckWithKey(rsa);
                }
                finally
                {
                    // Clears the key before the using block disposes the provider. If
                    // FromXmlString throws, the exception comes before this try, so only the
                    // disposal runs.
                    rsa.Clear();
                }
            }
        }

        /// <summary>
        /// Tries the signatures in order and stops at the first one whose embedded modulus and
        /// exponent equal the key's and whose signature verifies. The verified input is the signed
        /// region followed by that signature's signed part, so its length is signedDataLength +
        /// SignedPartLength, for example 50 + 300 = 350. If nothing verifies, the status is
        /// InvalidSignature when at least one signature named the key, and KeyNotFound otherwise,
        /// including when there are no signatures.
        /// </summary>
        internal VerificationResult CheckWithKey(RSACryptoServiceProvider publicKey)
        {
            VerificationResult result = new VerificationResult();
            bool keyFound = false;
            foreach (SignatureInfo signature in this.Signatures)
            {
                var rsaKeyInfo = publicKey.ExportParameters(false);
                byte[] publicExponent = rsaKeyInfo.Exponent;
                if (rsaKeyInfo.Modulus.SequenceEqual(signature.Modulus) && publicExponent.SequenceEqual(signature.Exponent))
                {
                    keyFound = true;
                    byte[] source = new byte[this.signedDataLength + signature.SignedPartLength];
                    Array.Copy(this.RawData, this.signedDataOffset, source, 0, this.signedDataLength);
                    Array.Copy(this.RawData, signature.SignedPartOffset, source, this.signedDataLength, signature.SignedPartLength);
                    // The hash algorithm name comes from a message helper and is mapped to its OID
                    // for VerifyData.
                    bool verified = publicKey.VerifyData(source, CryptoConfig.MapNameToOID(DebugMessage.ObserveLayout()), signature.Value);
                    if (verified)
                    {
                        result.IsValid = true;
                        result.Status = VerificationStatus.Valid;
                        result.Signature = signature;
                        break;
                    }
                }
            }

            if (!result.IsValid)
            {
                result.IsValid = false;
                result.Status = keyFound ? VerificationStatus.InvalidSignature : VerificationStatus.KeyNotFound;
                result.Signature = null;
            }

            return result;
        }

        /// <summary>
        /// Outcome of CheckWithKey; Signature is set only when the result is valid.
        /// </summary>
        internal class VerificationResult
        {
            private bool isValid;

            private VerificationStatus status;

            private SignatureInfo signature;

            public bool IsValid
            {
                get
                {
                    return this.isValid;
                }

                set
                {
                    this.isValid = value;
                }
            }

            public VerificationStatus Status
            {
                get
                {
                    return this.status;
                }

                set
                {
                    this.status = value;
                }
            }

            public SignatureInfo Signature
            {
                get
                {
                    return this.signature;
                }
                    
                set
                {
                    this.signature = value;
                }
            }
        }

        /// <summary>
        /// Describes one signature record by offsets into the owner's RawData; each byte property
        /// returns a new copy every time it is read.
        /// </summary>
        internal class SignatureInfo
        {
            private readonly SignedLicense owner;

            private readonly int modulusOffset;

            private readonly int modulusLength;

            private readonly int exponentOffset;

            private readonly int exponentLength;

            private readonly int dateOffset;

            private readonly int dateLength;

            private readonly int valueOffset;

            private readonly int valueLength;

            private readonly int signedPartOffset;

            private readonly int signedPartLength;

            internal SignatureInfo(
                SignedLicense owner,
                int modulusOffset,
                int modulusLength,
                int exponentOffset,
                int exponentLength,
                int dateOffset,
                int dateLength,
                int valueOffset,
                int valueLength,
                int signedPartOffset,
                int signedPartLength)
            {
                this.owner = owner;
                this.modulusOffset = modulusOffset;
                this.modulusLength = modulusLength;
                this.exponentOffset = exponentOffset;
                this.exponentLength = exponentLength;
                this.dateOffset = dateOffset;
                this.dateLength = dateLength;
                this.valueOffset = valueOffset;
                this.valueLength = valueLength;
                this.signedPartOffset = signedPartOffset;
                this.signedPartLength = signedPartLength;
            }

            public byte[] Modulus
            {
                get
                {
                    return this.Extract(modulusOffset, modulusLength);
                }
            }

            public byte[] Exponent
            {
                get
                {
                    return this.Extract(exponentOffset, exponentLength);
                }
            }

            /// <summary>
            /// The date is parsed only when this property is read, with an exact format and the
            /// invariant culture. A badly formed date therefore passes deserialization and throws
            /// FormatException here.
            /// </summary>
            public DateTimeOffset SignedAt
            {
                get
                {
                    return DateTimeOffset.ParseExact(Encoding.UTF8.GetString(this.Extract(dateOffset, dateLength)), ClearDatabase.NegotiateGrid.FinalizeLicense(), CultureInfo.InvariantCulture);
                }
            }

            private byte[] Extract(int offset, int length)
            {
                byte[] bytes = new byte[length];
                Array.Copy(this.owner.RawData, offset, bytes, 0, length);
                return bytes;
            }

            public byte[] Value
            {
                get
                {
                    return this.Extract(valueOffset, valueLength);
                }
            }

            internal int SignedPartOffset
            {
                get
                {
                    return signedPartOffset;
                }
            }

            internal int SignedPartLength
            {
                get
                {
                    return this.signedPartLength;
                }
            }
        }

        /// <summary>
        /// KeyNotFound is the zero value, and so it is the default status of a new
        /// VerificationResult.
        /// </summary>
        internal enum VerificationStatus
        {
            KeyNotFound,
            InvalidSignature,
            Valid
        }
    }
}
