using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalraVan.Encryption.Internal.CypherIEnumerable;
using JalraVan.Encryption.Internal.ObserveLong;
using JalraVan.Encryption.Internal.ClearDatabase;
using JalraVan.Encryption.Internal.PresentSet;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Security;

namespace JalraVan.Encryption.Internal.SignStorage
{
    /// <summary>
    /// Builds the OpenPGP message: literal data, optionally compressed, then encrypted for every
    /// recipient key, optionally armored.
    /// </summary>
    internal static class PgpEncoder
    {
        /// <summary>
        /// Encodes the message with the keys using <see cref="SymmetricKeyAlgorithmTag.Aes256"/> encryption.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="output">The output stream.</param>
        /// <param name="keysRingInfo">The keys ring information.</param>
        /// <param name="properties">The encoding properties (armor, comment, integrity check and compression).</param>
        /// <exception cref="KeysException">Occurs when keys are invalid or empty.</exception>
        /// <exception cref="EncodingException">Occurs when encoding process has failed.</exception>
        public static void Encode(EncodingMessage message, Stream output, KeysRingInfo keysRingInfo, EncodingProperties properties)
		{
			try
			{
				// Check key info
                if (!keysRingInfo.IsValid())
                {
                    // Raised before any output is written. The catch filter lets it through
                    // unwrapped.
                    throw new KeysException(KeysException.KeysQuery.ArrangeInteger, NegotiateGrid.DestroyConsole());
                }

                // Keys are loaded before output is touched. A missing or non-encryption key throws
                // ArgumentException, which reaches the caller wrapped in EncodingException.
                var keys = keysRingInfo.LoadKeys();

				// Encode content
				using (
					var compressedData = new MemoryStream())
				{
					// The whole packet is built in memory first, because the encrypted stream is
					// opened with an exact length. Memory use grows with message size.
					if (properties.IsCompressed)
					{
						// Compress
						var compressedDataGenerator = new PgpCompressedDataGenerator(CompressionAlgorithmTag.Zip);

						try
						{
							using (var compressedOutput = compressedDataGenerator.Open(compressedData))
							{
								var literalDataGenerator = new PgpLiteralDataGenerator();

								try
								{
									using (var literalizedOutput = literalDataGenerator.Open(
										compressedOutput,
										PgpLiteralData.Binary,
										message.FileName,
										message.Length,
										message.Modified))
									{
										// Write message to stream
										message.Content.CopyTo(literalizedOutput, 32768);
									}
								}
								finally
								{
									literalDataGenerator.Close();
								}
							}
						}
						finally
						{
							compressedDataGenerator.Close();
						}
					}
					else
					{
						var literalDataGenerator = new PgpLiteralDataGenerator();

						try
						{
							using (var literalizedOutput = literalDataGenerator.Open(
								compressedData,
								PgpLiteralData.Binary,
								message.FileName,
								message.Length,
								message.Modified))
							{
								// Write message to stream
								message.Content.CopyTo(literalizedOutput, 32768);
							}
						}
						finally
						{
							literalDataGenerator.Close();
						}
					}

					// Encrypt compressed data
					compressedData.Seek(0, SeekOrigin.Begin);

					// Encrypt content
					var encryptedDataGenerator = new PgpEncryptedDataGenerator(SymmetricKeyAlgorithmTag.Aes256, properties.IntegrityCheck, new SecureRandom());

					// The cipher is always AES-256. IntegrityCheck only decides whether the integrity
					// packet is added.
					try
					{
						// Each key adds a recipient; the session key is encrypted once per key, so
						// any one of them can decrypt.
						foreach (var key in keys)
						{
							encryptedDataGenerator.AddMethod(key);
						}

						ArmoredOutputStream armorOut;
						Stream encryptedOut;
						if (properties.Armor)
						{
							// With no comments, an empty header dictionary is passed. The inner
							// using is disposed first, so the encrypted packet is complete before
							// the armor footer is written.
							using (
								armorOut = new ArmoredOutputStream(
									output,
									(properties.Comment == null
										? new Dictionary<string, string>(1)
										: properties.Comment
											.ToDictionary(a => a.Key, a => a.Value))))
							using (
								encryptedOut = encryptedDataGenerator.Open(armorOut, compressedData.Length))
							{
								compressedData.CopyTo(encryptedOut);
							}
						}
						else
						{
							using (
								encryptedOut = encryptedDataGenerator.Open(output, compressedData.Length))
							{
								compressedData.CopyTo(encryptedOut);
							}
						}
					}
					finally
					{
						encryptedDataGenerator.Close();
					}
				}
			}
			catch (Exception ex) when (!(ex is EncodingException || ex is KeysException))
			{
				// Any other failure, including I/O, base64 and BouncyCastle errors, is wrapped
				// with the original as inner exception. The two own exception types pass through,
				// so they are never wrapped twice.
				throw new EncodingException(EncodingException.ExceptionReason.AdministerQuery, NegotiateGrid.StopConfiguration(), ex);
			}
		}
    }
}
