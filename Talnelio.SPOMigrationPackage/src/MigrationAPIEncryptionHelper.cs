/*
 * AES encryption helpers used around a migration package. They encrypt a stream into memory,
 * encrypt a stream's text content, and decrypt a stream back into memory. They also decrypt log
 * files into a "decrypted" subfolder, decrypt a Base64 string, and make random keys and IVs. Both
 * sides must use the same key and IV, and CreateKey yields a 32-byte (AES-256) key. The three
 * stream methods catch every exception and return null, while the file and string methods let
 * exceptions reach the caller.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Talnelio.Common;

namespace Talnelio.SPOMigrationPackage
{
    public static class MigrationAPIEncryptionHelper
    {

        #region *** Encrypt and decrypt from local files to local files ***
        #region *** Stream and byte array operations ***
        /// <summary>
        /// Return encrypted stream from source input stream.
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        public static Stream GetEncryptedStream(Stream sourceStream, byte[] key, byte[] iv)
        {
            try
            {
                var memoryStream = new HugeMemoryStream();

                var encryptor = new AesCryptoServiceProvider().CreateEncryptor(key, iv);
                // cryptoStream is never disposed, because disposing it would also close
                // memoryStream, which is the stream returned to the caller.
                var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
                sourceStream.CopyTo(cryptoStream);
                // Writes the last block with its padding. Without it the tail of the ciphertext
                // would be missing and decryption would fail. For example, 20 input bytes become
                // 32 ciphertext bytes with 16-byte blocks.
                cryptoStream.FlushFinalBlock();

                // Rewound so the caller reads the ciphertext from its first byte.
                memoryStream.Position = 0;
                return memoryStream;
            }
            catch (Exception)
            {
                // Any failure, such as a key of the wrong length or a read error, gives null, so
                // callers must check the result.
                return null;
            }
        }

        /// <summary>
        /// Return encrypted stream from the text content of the source input stream.
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        public static Stream GetEncryptedStreamPak(Stream sourceStream, byte[] key, byte[] iv)
        {
            try
            {
                // Unlike GetEncryptedStream, the source is read as text and written again by a
                // StreamWriter, which writes UTF-8 by default. The encrypted bytes can therefore
                // differ from a byte copy when the source is not UTF-8 text.
                using (Aes aes = Aes.Create())
                using (ICryptoTransform cryptor = aes.CreateEncryptor(key, iv))
                using (MemoryStream memoryStream = new MemoryStream())
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptor, CryptoStreamMode.Write))
                {
                    // Leaving this block disposes the writer, which flushes it and disposes
                    // cryptoStream so the final padded block is written. This has to happen before
                    // ToArray is called.
                    using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                    {
                        // The StreamReader is not disposed, so sourceStream is not closed by it.
                        string contents = new StreamReader(sourceStream).ReadToEnd();

                        streamWriter.Write(contents);
                    }

                    // ToArray still works after the writer chain has closed memoryStream. The copy
                    // gives the caller an open stream positioned at 0.
                    return new MemoryStream(memoryStream.ToArray());
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Return decrypted stream from source input stream.
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        public static Stream GetDecryptedStream(Stream sourceStream, byte[] key, byte[] iv)
        {
            Stream resultStream;

            try
            {
                using (var aesAlgorithm = new AesCryptoServiceProvider())
                {
                    ICryptoTransform decryptor = null;
                    aesAlgorithm.Key = key;
                    // PKCS7 padding, as the encrypt helpers above write it, so the pad bytes are
                    // stripped on read.
                    aesAlgorithm.Padding = PaddingMode.PKCS7;
                    aesAlgorithm.IV = iv;
                    // The transform takes its key and IV from these arguments, the same values set
                    // on the provider just above.
                    decryptor = aesAlgorithm.CreateDecryptor(key, iv);

                    // In read mode, disposing the CryptoStream also closes sourceStream, so the
                    // caller's stream is closed after this call.
                    using (var cryptoStream = new CryptoStream(sourceStream, decryptor, CryptoStreamMode.Read))
                    {
                        // The plaintext bytes are copied as they are, so binary content and text
                        // alike come back unchanged.
                        resultStream = new MemoryStream();
                        cryptoStream.CopyTo(resultStream);
                        // Rewound so the caller reads the plaintext from the start.
                        resultStream.Position = 0;
                    }
                }
            }
            catch (Exception)
            {
                // A wrong key or IV, corrupt data or bad padding throws inside the block, and the
                // method then returns null.
                resultStream = null;
            }

            return resultStream;
        }
        #endregion

        #region *** File Operations ***
        /// <summary>
        /// Decrypt log and error files.
        /// Places decrypted files into a "decrypted" folder in the folder that package files are stored.
        /// </summary>
        /// <param name="logPath"></param>
        /// <param name="sourceFile"></param>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        public static void DecryptLogAndError(string logPath, string sourceFile, byte[] key, byte[] iv)
        {
            var decryptedFilesDirectory = Path.Combine(logPath, "decrypted");
            if (!Directory.Exists(decryptedFilesDirectory))
            {
                Directory.CreateDirectory(decryptedFilesDirectory);
            }


            // sourceFile is a name relative to logPath. The output keeps the same file name under
            // "decrypted", and File.Create overwrites any earlier copy.
            sourceFile = Path.Combine(logPath, sourceFile);

            using (FileStream sourceFileStream = File.OpenRead(sourceFile))
            using (FileStream resultStream = File.Create(Path.Combine(decryptedFilesDirectory, Path.GetFileName(sourceFile))))
            using (var aesAlgorithm = new AesCryptoServiceProvider())
            {
                aesAlgorithm.Key = key;
                // Padding is not set here, so the provider's default of PKCS7 applies.
                aesAlgorithm.IV = iv;

                using (ICryptoTransform decryptor = aesAlgorithm.CreateDecryptor(aesAlgorithm.Key, aesAlgorithm.IV))
                using (CryptoStream csDecrypt = new CryptoStream(sourceFileStream, decryptor, CryptoStreamMode.Read))
                {
                    csDecrypt.CopyTo(resultStream);
                }
            }
        }

        /// <summary>
        /// Decrypts every file directly inside logPath, using one key and IV for all of them. An
        /// exception on one file ends the loop, and files already done stay written.
        /// </summary>
        public static void DecryptLogsAndErrors(string logPath, byte[] key, byte[] iv)
        {
            // GetFiles returns files only and does not search subfolders, so the "decrypted"
            // folder and its contents are never picked up.
            string[] files = Directory.GetFiles(logPath);
            string decryptedFilesDirectory = Path.Combine(logPath, "decrypted");
            if (!Directory.Exists(decryptedFilesDirectory))
            {
                Directory.CreateDirectory(decryptedFilesDirectory);
            }


            for (int i = 0; i < files.Length; i++)
            {
                string file = files[i];

                using (FileStream sourceFileStream = File.OpenRead(file))
                using (FileStream resultStream = File.Create(Path.Combine(decryptedFilesDirectory, Path.GetFileName(file))))
                using (var aesAlgorithm = new AesCryptoServiceProvider())
                {
                    aesAlgorithm.Key = key;
                    aesAlgorithm.IV = iv;

                    using (ICryptoTransform decryptor = aesAlgorithm.CreateDecryptor(aesAlgorithm.Key, aesAlgorithm.IV))
                    using (CryptoStream csDecrypt = new CryptoStream(sourceFileStream, decryptor, CryptoStreamMode.Read))
                    {
                        csDecrypt.CopyTo(resultStream);
                    }
                }
            }
        }
        #endregion

        #region *** String ***
        public static string DecryptString(string encryptedText, byte[] key, byte[] iv)
        {
            string plaintext;

            ICryptoTransform decryptor;
            using (var aesAlgorithm = new AesCryptoServiceProvider())
            {
                decryptor = aesAlgorithm.CreateDecryptor(key, iv);
            }

            // The input must be Base64; otherwise a FormatException is thrown before any
            // decryption.
            var cryptedText = Convert.FromBase64String(encryptedText);

            using (var msDecrypt = new MemoryStream(cryptedText))
            using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
            {
                // Plaintext is never longer than the ciphertext, so this buffer is large enough.
                // Reads repeat until the stream ends; unused space stays zero and is trimmed
                // below.
                var fromEncrypt = new byte[cryptedText.Length];

                int totalRead = 0;
                int bytesRead;
                // Read may return fewer bytes than asked for, so the loop continues until it
                // returns 0.
                while ((bytesRead = csDecrypt.Read(fromEncrypt, totalRead, fromEncrypt.Length - totalRead)) > 0)
                {
                    totalRead += bytesRead;
                }

                // The whole buffer is decoded. For example, 32 ciphertext bytes holding 20
                // plaintext bytes leave 12 zero bytes, which become '\0' characters and are
                // trimmed. A plaintext that really ends in zero bytes loses them too.
                plaintext = new UTF8Encoding().GetString(fromEncrypt).TrimEnd('\0');
            }

            return plaintext;
        }
        #endregion
        #endregion

        public static byte[] CreateKey()
        {
            // 32 bytes gives an AES-256 key.
            return GetRandomBytes(32);
        }

        public static byte[] CreateIV()
        {
            // 16 bytes matches the AES block size, which is the IV length AES needs.
            return GetRandomBytes(16);
        }

        private static byte[] GetRandomBytes(int length)
        {
            var bytes = new byte[length];
            // Uses a cryptographic random generator, so keys and IVs are not predictable.
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return bytes;
        }
    }
}
