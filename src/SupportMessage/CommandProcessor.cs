/*
 * Runs numbered commands from the COM entry point and, for the encryption commands, checks the
 * inputs and builds PGP-encoded output in memory. Command 1 stores an activation key that commands
 * 10 and 11 later pass to an activation check, so a client is expected to send it first on the
 * same processor. Command 11 parses a binary descriptor with cursor-based readers. The readers
 * share one position, advance it on each successful read and return false on failure, which the
 * caller turns into an exception. Both encryption paths end in Encrypt with a key set, file name,
 * timestamp and encoding options.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JalraVan.Encryption.Internal.EndWindow;
using JalraVan.Encryption.Internal.PushAction;
using JalraVan.Encryption.Internal.BuildRow;
using JalraVan.Encryption.Internal.SignStorage;
using JalraVan.Encryption.Internal.ClearDatabase;
using JalraVan.Encryption.Internal.CypherIEnumerable;
using JalraVan.Encryption.Internal.ObserveLong;
using JalraVan.Encryption.Internal.PresentSet;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace JalraVan.Encryption.Internal.SupportMessage
{
    internal class CommandProcessor
    {
        /// <summary>
        /// Set only by command 1, from UTF-8 input. It is null until then and is overwritten by
        /// each later command 1.
        /// </summary>
        private string activationKey;

        private static void WriteTrace(string message)
        {
            Trace.WriteLine(message);
        }

        private static void DumpBytes(byte[] data)
        {
            HexExtensions.DumpHex(data, WriteTrace, 0, null, 16*4);
        }

        /// <summary>
        /// Returns the command's result bytes. Only commands 5 and 6 can set output; every other
        /// path leaves it null. Command 1 and any unrecognised command return null. The finally
        /// block releases the callback's COM wrapper after every call, whether it succeeds or
        /// fails, so the callback is not usable through this processor once the call returns.
        /// </summary>
        public byte[] Execute(int command, byte[] input, byte[] keyData, long keyId, out byte[] output, ArrangeWindow callback)
        {
            try
            {
                switch (command)
                {
                    case 0:
                        output = null;
                        // Ignores input, keyData and keyId and only concatenates a NegotiateGrid
                        // string with the build version.
                        return Encoding.UTF8.GetBytes(NegotiateGrid.PresentSingle() + BuildInfo.Version);
                    case 1:
                        // Any bytes are accepted, but a null input makes GetString throw, and that
                        // exception passes through the catch below.
                        activationKey = Encoding.UTF8.GetString(input);
                        output = null;
                        break;
                    case 5:
                    case 6:
                        // Both RSA commands go to StartInt16 with the command number passed along
                        // unchanged.
                        return StartInt16.ExecuteRsa(command, input, keyData, keyId, out output, callback);
                    case 10:
                        output = null;
                        return EncryptSimple(input, keyData, keyId, callback);
                    case 11:
                        output = null;
                        return EncryptFromDescriptor(input, keyData, callback);
                }
                output = null;
                return null;
            }
            catch (Exception)
            {
                output = null;
                // The bare throw keeps the original stack trace.
                throw;
            }
            finally
            {
                if (callback != null)
                {
                    Marshal.ReleaseComObject(callback);
                }
            }
        }

        /// <summary>
        /// Encrypts with fixed options (armor, integrity check and compression all on), a file name
        /// taken from NegotiateGrid and the current local time as the modification time. The
        /// activation check runs before any argument check, so an unactivated call fails even when
        /// its arguments are valid.
        /// </summary>
        private byte[] EncryptSimple(byte[] plainData, byte[] keyData, long keyId, ArrangeWindow callback)
        {
            if (!new StartInt16{NegotiateChar = activationKey}.InitiateActivation(callback))
            {
                throw new Exception(NegotiateGrid.NotifyGrid());
            }
            if (plainData == null)
            {
                throw new Exception(NegotiateGrid.AddUser());
            }
            if (keyData == null)
            {
                throw new Exception(NegotiateGrid.MinimizeFunc());
            }
            // Only zero is rejected here; negative ids pass through unchanged.
            if (keyId == 0)
            {
                throw new Exception(NegotiateGrid.EnsureError());
            }
            return Encrypt(plainData, NegotiateGrid.RemoveView(), DateTime.Now.Ticks, KeysRingInfo.FromBytes(keyData, keyId), EncodingProperties.Default.WithArmor(true).WithIntegrityCheck(true).WithCompression(true));
        }

        /// <summary>
        /// Descriptor layout, read in this order: a fixed int32 header and a key count. Each key
        /// then has a length-prefixed key blob, an id count and that many 64-bit ids. After the
        /// keys come the modification ticks, a length-prefixed UTF-8 file name, armor, integrity
        /// and compression bytes, a header count with that many name/value string pairs, and a
        /// fixed int32 trailer. Example: one 10-byte key with one id, file name "a" and no headers
        /// takes 4+4+14+4+8+8+5+3+4+4 = 58 bytes.
        /// </summary>
        private byte[] EncryptFromDescriptor(byte[] plainData, byte[] descriptor, ArrangeWindow callback)
        {
            if (!new StartInt16{NegotiateChar = activationKey}.InitiateActivation(callback))
            {
                throw new Exception(NegotiateGrid.NotifyGrid());
            }
            if (plainData == null)
            {
                throw new Exception(NegotiateGrid.AddUser());
            }
            if (descriptor == null)
            {
                throw new Exception(NegotiateGrid.ReceiveMemoryStream());
            }
            int position = 0;
            int header;
            if (!ReadInt32(descriptor, ref position, out header))
            {
                throw new Exception(NegotiateGrid.ArrangeInt32());
            }
            // A buffer too short for the header and a wrong header value raise the same message.
            if (header != 1883189706)
            {
                throw new Exception(NegotiateGrid.ArrangeInt32());
            }
            List<KeysRingInfo> keys = new List<KeysRingInfo>();
            int keyCount;
            if (!ReadInt32(descriptor, ref position, out keyCount))
            {
                throw new Exception(NegotiateGrid.TransmitString());
            }
            // At least one key is required, so Combine below never gets an empty array.
            if (keyCount <= 0)
            {
                throw new Exception(NegotiateGrid.TransmitString());
            }
            for (int keyIndex = 0; keyIndex < keyCount; keyIndex++)
            {
                byte[] keyBytes;
                if (!ReadBytes(descriptor, ref position, out keyBytes))
                {
                    throw new Exception(NegotiateGrid.FinalizeApplication());
                }
                if (keyBytes.Length == 0)
                {
                    throw new Exception(NegotiateGrid.ConfirmConsole());
                }

                // A fresh list for each key keeps each builder callback limited to the ids read
                // for that key.
                List<ulong> ids = new List<ulong>();
                int idCount;
                if (!ReadInt32(descriptor, ref position, out idCount))
                {
                    throw new Exception(NegotiateGrid.MaximizeInt16());
                }
                if (idCount < 1)
                {
                    // The id values themselves are not checked, so zero is accepted here, unlike
                    // keyId in EncryptSimple.
                    throw new Exception(NegotiateGrid.NegotiateFileStream());
                }
                for (int idIndex = 0; idIndex < idCount; idIndex++)
                {
                    ulong readId;
                    if (!ReadUInt64(descriptor, ref position, out readId))
                    {
                        throw new Exception(NegotiateGrid.IntroduceInt32());
                    }
                    ids.Add(readId);
                }
                keys.Add(KeysRingInfo.FromBytes(keyBytes, builder =>
                {
                    foreach (ulong value in ids)
                    {
                        builder.AddKeyId(value);
                    }
                }));
            }
            // Merges the per-key rings into the one set used for the single encryption call.
            KeysRingInfo keySet = KeysRingInfo.Combine(keys.ToArray());
            if (!ReadInt64(descriptor, ref position, out var modificationTicks))
            {
                throw new Exception(NegotiateGrid.CompleteCustomer());
            }
            if (!ReadString(descriptor, ref position, out string fileName))
            {
                throw new Exception(NegotiateGrid.PushLong());
            }
            // ReadString accepts zero-length strings, so an empty name has to be rejected here.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new Exception(NegotiateGrid.EvaluateDate());
            }
            // Each flag byte replaces one default in fixed order: armor, then integrity check,
            // then compression. Any nonzero byte means true.
            EncodingProperties options = EncodingProperties.Default;
            if (!ReadBoolean(descriptor, ref position, out var firstFlag))
            {
                throw new Exception(NegotiateGrid.FinalizeProcedure());
            }
            options = options.WithArmor(firstFlag);
            if (!ReadBoolean(descriptor, ref position, out var secondFlag))
            {
                throw new Exception(NegotiateGrid.ObserveHash());
            }
            options = options.WithIntegrityCheck(secondFlag);
            if (!ReadBoolean(descriptor, ref position, out var thirdFlag))
            {
                throw new Exception(NegotiateGrid.TransmitStack());
            }
            options = options.WithCompression(thirdFlag);
            if (!ReadInt32(descriptor, ref position, out var headerCount))
            {
                throw new Exception(NegotiateGrid.AssertTimeSpan());
            }
            if (headerCount < 0)
            {
                throw new Exception(NegotiateGrid.AssertTimeSpan());
            }
            // With zero headers, WithComment is never called.
            if (headerCount > 0)
            {
                Dictionary<string, string> headers = new Dictionary<string, string>();
                for (int headerIndex = 0; headerIndex < headerCount; headerIndex++)
                {
                    if (!ReadString(descriptor, ref position, out var headerName))
                    {
                        throw new Exception(NegotiateGrid.SurveyWindow());
                    }
                    if (!ReadString(descriptor, ref position, out var headerValue))
                    {
                        throw new Exception(NegotiateGrid.FinishRow());
                    }
                    // Duplicate names keep the last value read, because the indexer overwrites.
                    headers[headerName] = headerValue;
                }
                options = options.WithComment(headers);
            }
            if (!ReadInt32(descriptor, ref position, out var trailer))
            {
                throw new Exception(NegotiateGrid.NotifyHash());
            }
            if (trailer != 1781015375)
            {
                throw new Exception(NegotiateGrid.NotifyHash());
            }
            // Rejects any bytes after the trailer, so the descriptor must be consumed exactly.
            if (position != descriptor.Length)
            {
                throw new Exception(NegotiateGrid.DesignApplication());
            }
            return Encrypt(plainData, fileName, modificationTicks, keySet, options);
        }

        /// <summary>
        /// Wraps plainData in a stream, encodes it with the given file name and timestamp into a
        /// growable output stream and returns what was written. new DateTime throws for ticks
        /// outside the DateTime range, for example a negative value from the descriptor, and that
        /// exception reaches Execute's catch.
        /// </summary>
        private static byte[] Encrypt(byte[] plainData, string fileName, long modificationTicks, KeysRingInfo keySet, EncodingProperties options)
        {
            using (MemoryStream outputStream = new MemoryStream())
            {
                using (MemoryStream inputStream = new MemoryStream(plainData))
                {
                    PgpEncoder.Encode(EncodingMessage.Create(inputStream, fileName, new DateTime(modificationTicks)), outputStream, keySet, options);
                }
                // Runs after the input stream is disposed but while the output stream is still
                // open.
                return outputStream.ToArray();
            }
        }

        /// <summary>
        /// A zero length prefix yields an empty string, not null; null is returned only when
        /// ReadBytes fails.
        /// </summary>
        private bool ReadString(byte[] buffer, ref int position, out string value)
        {
            if (!ReadBytes(buffer, ref position, out var bytes))
            {
                value = null;
                return false;
            }
            value = Encoding.UTF8.GetString(bytes);
            return true;
        }

        private bool ReadBoolean(byte[] buffer, ref int position, out bool value)
        {
            if (position + 1 > buffer.Length)
            {
                value = false;
                return false;
            }
            value = buffer[position] != 0;
            position++;
            return true;
        }

        /// <summary>
        /// Reads an int32 length, then that many bytes. If the length is invalid, the position has
        /// already moved past the prefix and is not restored; callers stop on false.
        /// </summary>
        private bool ReadBytes(byte[] buffer, ref int position, out byte[] value)
        {
            if (!ReadInt32(buffer, ref position, out int length))
            {
                value = null;
                return false;
            }
            // Comparing with buffer.Length - position instead of position + length avoids integer
            // overflow for very large lengths.
            if (length < 0 || length > buffer.Length - position)
            {
                value = null;
                return false;
            }
            value = new byte[length];
            Array.Copy(buffer, position, value, 0, length);
            position += length;
            return true;
        }

        private bool ReadUInt64(byte[] buffer, ref int position, out ulong value)
        {
            if (!ReadInt64(buffer, ref position, out long signedValue))
            {
                value = 0uL;
                return false;
            }
            // Reinterprets the bits, so a stored -1 becomes 18446744073709551615.
            value = (ulong)signedValue;
            return true;
        }

        /// <summary>
        /// On little-endian hosts the value is read least significant byte first. When position is
        /// a multiple of 8 it is loaded directly; otherwise it is assembled byte by byte, and both
        /// give the same result. On big-endian hosts the eight bytes are assembled most significant
        /// first.
        /// </summary>
        private unsafe bool ReadInt64(byte[] buffer, ref int position, out long value)
        {
            if (position + 8 > buffer.Length)
            {
                value = 0L;
                return false;
            }
            fixed (byte* pointer = &buffer[position])
            {
                if (position % 8 == 0 && BitConverter.IsLittleEndian)
                {
                    value = *(long*)pointer;
                }
                else if (BitConverter.IsLittleEndian)
                {
                    // The low half is cast to uint before widening, so a set top bit in byte 3
                    // does not sign-extend into the high 32 bits. For example, bytes FF FF FF FF
                    // 00 00 00 00 give 4294967295, not -1.
                    value = (uint)(*pointer | (pointer[1] << 8) | (pointer[2] << 16) | (pointer[3] << 24)) | ((long)(pointer[4] | (pointer[5] << 8) | (pointer[6] << 16) | (pointer[7] << 24)) << 32);
                }
                else
                {
                    value = (uint)((pointer[4] << 24) | (pointer[5] << 16) | (pointer[6] << 8) | pointer[7]) | ((long)((*pointer << 24) | (pointer[1] << 16) | (pointer[2] << 8) | pointer[3]) << 32);
                }
            }
            position += 8;
            return true;
        }

        /// <summary>
        /// Uses the same byte-order handling as ReadInt64 for four bytes, so bytes 01 00 00 00 read
        /// as 1 on a little-endian host.
        /// </summary>
        private unsafe bool ReadInt32(byte[] buffer, ref int position, out int value)
        {
            if (position + 4 > buffer.Length)
            {
                value = 0;
                return false;
            }
            fixed (byte* pointer = &buffer[position])
            {
                value = ((position % 4 == 0 && BitConverter.IsLittleEndian) ? (*(int*)pointer) : (BitConverter.IsLittleEndian ? (*pointer | (pointer[1] << 8) | (pointer[2] << 16) | (pointer[3] << 24)) : ((*pointer << 24) | (pointer[1] << 16) | (pointer[2] << 8) | pointer[3])));
            }
            position += 4;
            return true;
        }
    }
}
