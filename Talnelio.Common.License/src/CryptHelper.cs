/*
 * Derives a Triple DES key and IV from a string (by default the current Windows account name) and
 * uses them to encrypt and decrypt byte arrays through one shared stream routine. It also decodes
 * 25-character keys written in a 32-symbol alphabet. Val maps each character to 5 bits,
 * FiveBit2Hex packs each group of five into a 4-byte value printed as hex, and FiveBit2DecKey
 * turns those hex pairs into characters. The key and IV are fixed per instance in the constructor,
 * so encryption and decryption must use instances built from the same string.
 */
#region Using Derectives

using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Security.Principal;
using System.Security.Cryptography;

#endregion

namespace Talnelio.Common.License
{
  /// <summary>
  /// Provides all the cryptography help that is needed in TalnelioLicense
  /// </summary>
  public class CryptHelper
  {
    /// <summary>
    /// Shared by all instances but used only as a factory: each call passes this instance's own key
    /// and IV, so the provider's own key never affects the result.
    /// </summary>
    private static TripleDESCryptoServiceProvider tdsp = new TripleDESCryptoServiceProvider();
    private byte[] key;
    private byte[] iv;

    /// <summary>
    /// Class Constructor with no params
    /// </summary>
    internal CryptHelper()
    {
      // Data encrypted by this instance can be read back only by an instance built from the same
      // account name.
      this.SetKey(WindowsIdentity.GetCurrent().Name);
    }

    /// <summary>
    /// Class Constructor with a single param of machine key
    /// </summary>
    /// <param name="machineKey">The machine key(optionally external as MAC address)</param>
    internal CryptHelper(string machineKey)
    {
      this.SetKey(machineKey);
    }

    /// <summary>
    /// Set encryption actual keys according to a given string
    /// </summary>
    /// <param name="key">The string that should be the base for the key</param>
    private void SetKey(string key)
    {
      byte[] bytes = Encoding.Unicode.GetBytes(key);
      this.key = new byte[24];
      byte[] bytes1;
      // SHA-384 yields 48 bytes. Bytes 0 to 23 become the 24-byte Triple DES key and bytes 32 to
      // 39 the 8-byte IV, so the same string always gives the same key and IV.
      using (SHA384CryptoServiceProvider hash = new SHA384CryptoServiceProvider())
      {
        hash.ComputeHash(bytes);
        bytes1 = hash.Hash;
      }
      for (int i = 0; i < 24; i++)
        this.key[i] = bytes1[i];
      this.iv = new byte[8];
      for (int i = 32; i < 40; i++)
        this.iv[i - 32] = bytes1[i];
    }

    /// <summary>
    /// Encrypt text according to default keys set in constructor
    /// </summary>
    internal byte[] Encrypt(byte[] plainText)
    {
      // A null input returns null rather than throwing; Decrypt behaves the same way.
      if (plainText == null) return null;
      ICryptoTransform cryptoTransform = tdsp.CreateEncryptor(this.key, this.iv);

      return InternalEncrypt(plainText, cryptoTransform);
    }

    /// <summary>
    /// Decrypt ciphered text according to default keys set in constructor
    /// </summary>
    public byte[] Decrypt(byte[] cipherText)
    {
      if (cipherText == null) return null;
      ICryptoTransform cryptoTransform = tdsp.CreateDecryptor(this.key, this.iv);
      return InternalEncrypt(cipherText, cryptoTransform); 
    }
    /// <summary>
    /// Provide an internal encyption message according to the provided byte stream and crypto method
    /// </summary>
    /// <param name="plainText">bytes to encrypt</param>
    /// <param name="cryptoTransform">The cryptography method and settings to use for the transformation</param>
    /// <returns>The transformed bytes</returns>
    private static byte[] InternalEncrypt(byte[] plainText, ICryptoTransform cryptoTransform)
    {
      byte[] cipherText = null;
      if (plainText == null)
        return null;
      using (MemoryStream memoryStream = new MemoryStream())
      {
        // The same routine serves both directions, since the transform passed in decides whether
        // it encrypts or decrypts.
        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
        {
          cryptoStream.Write(plainText, 0, plainText.Length);
          // FlushFinalBlock writes the padded last block, so ToArray must come after it or the
          // output would miss that block.
          cryptoStream.FlushFinalBlock();
          cipherText = memoryStream.ToArray();
        }
      }
      return cipherText;
    }

    /// <summary>
    /// Converts a 5 bit encoded string to its text value
    /// </summary>
    /// <param name="inKey">A 25 character string made out of 5 bit encoded characters</param>
    /// <returns>The decoded text</returns>
    public static string FiveBit2DecKey(string inKey)
    {
      char[] ach = null;
      int i = 0;
      string s = CryptHelper.FiveBit2Hex(inKey);
      // Each pair of hex digits becomes one character, so 40 hex digits give 20 characters. The
      // zero bytes from each group's unused high bits become NUL characters, which are then
      // stripped.
      ach = new char[s.Length / 2];
      for (i = 0; i < (s.Length / 2); i++)
      {
        ach[i] = (char)((CryptHelper.HexVal(s[i * 2]) * 16) + CryptHelper.HexVal(s[(i * 2) + 1]));
      }
      return new string(ach).Replace("\0", "");
    }

    /// <summary>
    /// Converts a 25 character 5 bit encoded string into a hexadecimal string
    /// </summary>
    /// <param name="inKey">A 25 character long string</param>
    /// <returns>A 40 character long hexadecimal string</returns>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    internal static string FiveBit2Hex(string inKey)
    {
      if (inKey == null)
        throw new ArgumentNullException("inKey");
      if (inKey.Length != 25)
        throw new ArgumentException("Invalid 5 bit length");
      int num;
      StringBuilder builder = new StringBuilder();
      int i = 0;
      while (i < inKey.Length)
      {
        num = 0;
        // Reading j from 4 down to 0 makes the last character of each group the most significant 5
        // bits, and five characters fill 25 bits. For example, "22223" gives 1 shifted left by 20.
        int j = 4;
        while (j >= 0)
        {
          int num3 = CryptHelper.Val(inKey[i + j]);
          num = (num << 5) + num3;
          j--;
        }
        // BitConverter uses the machine's byte order, so on little-endian machines the low byte is
        // printed first; the fourth byte holds at most one bit.
        byte[] bytes = BitConverter.GetBytes(num);
        for (int k = 0; k < 4; k++)
        {
          builder.Append(bytes[k].ToString("X2", CultureInfo.InvariantCulture));
        }
        i += 5;
      }
      return builder.ToString();
    }

    /// <summary>
    /// This function calculates the 5 bit value of a key character
    /// </summary>
    /// <param name="Char">The character to be decoded</param>
    /// <returns>The 5 bit value of the character</returns>
    /// <exception cref="ArgumentException"></exception>
    internal static int Val(char Char)
    {
      // Digits 2 to 9 map to 0 to 7 and upper-case letters to the higher values: for example, 'A'
      // gives 8, 'J' gives 16 and 'Z' gives 31. Lower-case letters and other characters throw.
      if (Char.IsDigit(Char)) //2 to 9
        return Char - '2';
      if (!Char.IsLetter(Char) || !Char.IsUpper(Char))
        throw new ArgumentException("Invalid key character", "Char");
      if (Char > 'O') //P to Z
        return Char - 'O' + 20;
      if (Char > 'I') //J to N
        return Char - 'I' + 15;
      return Char - 'A' + 8; //A to H
    }

    /// <summary>
    /// Returns the value of a hexa-decimal character using a specific culture
    /// </summary>
    /// <param name="Char">The character to convert</param>
    /// <returns>The parsed converted value of the Hexa-Decimal digit</returns>
    internal static int HexVal(char Char)
    {
      // Characters '0' to '9' and 'A' to 'F' (either case) give 0 to 15; any other character makes
      // int.Parse throw a FormatException.
      return int.Parse(Char.ToString(), NumberStyles.HexNumber,
                          CultureInfo.InvariantCulture);
    }
  }
}
