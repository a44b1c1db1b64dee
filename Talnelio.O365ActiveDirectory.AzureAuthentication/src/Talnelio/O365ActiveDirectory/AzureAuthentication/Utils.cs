/*
 * Encrypts and decrypts strings with AES and carries the ciphertext as Base64 text. The
 * three-argument forms take or return a raw key and IV. The single-argument forms derive a 32-byte
 * key and a 16-byte IV from a constant password and salt, so text from EncryptString(string)
 * decrypts with DecryptString(string). The single-argument decryptor also probes config values:
 * text that is not Base64, or that fails to decrypt, comes back unchanged.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Serilog;

namespace Talnelio.O365ActiveDirectory.AzureAuthentication
{
    public static class Utils
    {
        const string enryptionKey = "<encryption-password>";
        static Utils()
        {
        }

        // Encrypt
        public static string EncryptString(string text, ref byte[] key, ref byte[] iv)
        {
            string outStr; // Encrypted string to return
            var alg = new System.Text.UTF8Encoding();// UTF8Encoding object

            using (var aesAlg = new AesCryptoServiceProvider())
            {
                // generate a key and IV if needed
                if ((key == null) || (iv == null))
                {
                    // When either is null both are replaced, and the ref parameters hand the new
                    // key and IV back so the caller can decrypt later.
                    aesAlg.GenerateKey();
                    key = aesAlg.Key;
                    aesAlg.GenerateIV();
                    iv = aesAlg.IV;
                }
                else // otherwise use the supplied key and IV
                {
                    aesAlg.Key = key;
                    aesAlg.IV = iv;
                }

                // Create a encryptor to perform the stream transform.
                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        var toEncrypt = alg.GetBytes(text); // convert text string to bytes UTF8
                        csEncrypt.Write(toEncrypt, 0, toEncrypt.Length); // write bytes to crypto stream
                        // FlushFinalBlock writes the padded last block, and reading the stream
                        // before it would lose up to one block. For example, 5 UTF-8 bytes pad to
                        // one 16-byte block, which gives 24 Base64 characters.
                        csEncrypt.FlushFinalBlock();
                        outStr = Convert.ToBase64String(msEncrypt.ToArray());
                    }

                }
            }
            return outStr;
        }

        public static string DecryptString(string encryptedText, byte[] key, byte[] iv)
        {
            string outStr;
            ICryptoTransform decryptor;

            using (var aesAlg = new AesCryptoServiceProvider())
            {
                decryptor = aesAlg.CreateDecryptor(key, iv); // Create a new decryptor
            }

            byte[] cipher = Convert.FromBase64String(encryptedText); // convert encryptedText from base64 to byte array

            using (var msDecrypt = new MemoryStream(cipher))
            {
                using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    // The buffer is as long as the ciphertext, which covers the plaintext plus its
                    // padding. For "hello", 16 bytes are read into, 5 hold text and 11 stay zero.
                    var toDecrypt = new byte[cipher.Length];
                    csDecrypt.Read(toDecrypt, 0, toDecrypt.Length);
                    outStr = new System.Text.UTF8Encoding().GetString(toDecrypt).TrimEnd(StringSplits.ZeroChar); // We need to trim any trailing zero's, otherwise the decryption won't match anything
                }
            }
            return outStr;
        }

        // Single argument forms (which use encryption key) to simplify encryption of config files

        // Encrypt a string
        public static string EncryptString(string clearText)
        {
            // Setup key and IV
            var derivedPassword = new PasswordDeriveBytes(enryptionKey, new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c });
            // Key and IV come from one derivation stream in this order. Swapping the two calls or
            // changing the sizes would yield different bytes, and stored values would no longer
            // decrypt.
            byte[] key = derivedPassword.GetBytes(32);
            byte[] iv = derivedPassword.GetBytes(16);
            return Utils.EncryptString(clearText, ref key, ref iv);
        }


        //Decrypt a string - we can't throw exceptions here as this is used to evaluate if a stored string in config file is encrypted or not
        public static string DecryptString(string cipherText)
        {
            try
            {
                Convert.FromBase64String(cipherText); // If this is plaintext, it may throw a format exception, and avoids a decrypt attempt if not needed
                byte[] key;
                byte[] iv;
                var derivedPassword = new PasswordDeriveBytes(enryptionKey, new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c });
                key = derivedPassword.GetBytes(32);
                iv = derivedPassword.GetBytes(16);
                return Utils.DecryptString(cipherText, key, iv);                
            }
            catch (System.FormatException)
            {
                // For example, "abc" has three characters, which is not a valid Base64 length, so
                // it is returned as is.
                return cipherText; // If it's not base64 from a convert so it's most likely in plaintext
            }
            catch (CryptographicException)
            {
                // Base64 text not made with this key normally fails the padding check here and is
                // returned unchanged.
                return cipherText; // If the cipher is bad, return as is
            }
            catch (Exception)
            {
                // Any other failure, such as a null argument, yields an empty string rather than
                // the input.
                return "";
            }            
        }
    }
}
