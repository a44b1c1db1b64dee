/*
 * Turns a stream with a masked header into a plain MemoryStream, optionally decrypting it with DES
 * and passing it to Inflater.Decompress, according to flags in that header. DecryptStream unmasks
 * and parses the header, picks the DES key either from the header or from the executing assembly's
 * public key, and then reads the body. When the key comes from the assembly, GetRsaParameters
 * builds an RSA key from that same public key, and VerifySignature checks a SHA-1 signature over
 * the finished output. A mismatch throws instead of returning data.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

[Obfuscation(Feature = "dead code", Exclude = true, StripAfterObfuscation = false)]
internal class SignedPayloadReader
{
    /// <summary>
    /// Marker bytes that GetRsaParameters requires at offset 20 of a 160-byte key blob and at
    /// offset 8 of any other blob.
    /// </summary>
    private static byte[] publicKeyMagic;
    private static byte[] privateKeyMagic;

    static SignedPayloadReader()
    {
        publicKeyMagic = new byte[] { 0x52, 0x53, 0x41, 0x31 };
        privateKeyMagic = new byte[] { 0x52, 0x53, 0x41, 0x32 };
    }

    public static Stream DecryptStream(Stream input)
    {
        BinaryReader reader = new BinaryReader(input);
        DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
        int headerLength = reader.ReadUInt16();
        byte[] header = new byte[headerLength];
        reader.Read(header, 0, headerLength);

        // Header byte i is XORed with mask[i % 4], so the mask repeats every four bytes; header
        // byte 5, for example, uses mask[1].
        byte[] mask = new byte[4];
        reader.Read(mask, 0, 4);
        for (int index = 0; index < headerLength; index++)
        {
            header[index] = (byte)(header[index] ^ mask[index % 4]);
        }

        BinaryReader headerReader = new BinaryReader(new MemoryStream(header, false));
        // The leading string is read only to move past it.
        headerReader.ReadString();
        bool encrypted = headerReader.ReadBoolean();
        bool compressed = headerReader.ReadBoolean();
        int signatureLength = headerReader.ReadInt32();
        byte[] signature = new byte[signatureLength];
        headerReader.Read(signature, 0, signatureLength);
        bool keyInHeader = headerReader.ReadBoolean();
        int keyLength = headerReader.ReadByte();
        byte[] key = new byte[keyLength];
        RSACryptoServiceProvider rsa = null;

        // Without a key in the header, the DES key comes from the assembly's public key and the
        // output must also pass the RSA signature check below. An unsigned assembly throws here.
        if (!keyInHeader)
        {
            byte[] publicKey = Assembly.GetExecutingAssembly().GetName().GetPublicKey();
            if (publicKey == null || publicKey.Length != 160)
            {
                throw new InvalidOperationException();
            }
            // Copies keyLength bytes starting at offset 12, so keyLength must be at least 6 for
            // key[5] to exist.
            Buffer.BlockCopy(publicKey, 12, key, 0, keyLength);
            key[5] |= 0x80;
            rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(GetRsaParameters(publicKey));
        }

        if (encrypted)
        {
            if (keyInHeader)
            {
                // Key bytes are read after the key length, and the IV comes next, so the order of
                // these reads must follow the header layout.
                headerReader.Read(key, 0, keyLength);
            }
            int ivLength = headerReader.ReadByte();
            byte[] iv = new byte[ivLength];
            headerReader.Read(iv, 0, ivLength);
            provider.IV = iv;
            // DES accepts only an 8-byte key, so any other keyLength makes this setter throw.
            provider.Key = key;
        }

        MemoryStream output = new MemoryStream();
        if (encrypted)
        {
            // Disposing the CryptoStream also closes the input stream.
            using (CryptoStream cryptoStream = new CryptoStream(reader.BaseStream, provider.CreateDecryptor(), CryptoStreamMode.Read))
            {
                if (compressed)
                {
                    Inflater.Decompress(cryptoStream, output);
                }
                else
                {
                    CopyStream(cryptoStream, output);
                }
            }
        }
        else if (compressed)
        {
            Inflater.Decompress(reader.BaseStream, output);
        }
        else
        {
            CopyStream(reader.BaseStream, output);
        }

        if (rsa != null)
        {
            // The hash has to cover the whole output, so the position is rewound before hashing
            // and again before the stream is returned.
            output.Position = 0L;
            if (!VerifySignature(rsa, output, signature))
            {
                throw new InvalidOperationException();
            }
        }

        output.Position = 0L;
        return output;
    }

    /// <summary>
    /// Returns null, without copying, when the range runs past the end of source; the Array.Reverse
    /// calls in GetRsaParameters then throw on that null.
    /// </summary>
    private static byte[] CopyRange(byte[] source, int startIndex, int length)
    {
        if (source == null || source.Length < startIndex + length)
        {
            return null;
        }
        byte[] buffer = new byte[length];
        Array.Copy(source, startIndex, buffer, 0, length);
        return buffer;
    }

    private static void CopyStream(Stream source, Stream destination)
    {
        byte[] buffer = new byte[0x1000];
        int count;
        while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
        {
            destination.Write(buffer, 0, count);
        }
    }

    /// <summary>
    /// Blob fields are stored little-endian, and RSAParameters expects big-endian, so each field is
    /// reversed. In a 160-byte blob the exponent sits at 20+8=28 and the modulus at 32..160. In any
    /// other blob the exponent sits at 16, and fields continue through D, which ends at 596, so
    /// such blobs need at least 596 bytes.
    /// </summary>
    private static RSAParameters GetRsaParameters(byte[] keyBlob)
    {
        bool isPublicKey = keyBlob.Length == 160;
        if (isPublicKey && !MatchesAt(keyBlob, publicKeyMagic, 20))
        {
            // When the marker is missing, an empty parameter set is returned, and ImportParameters
            // then has no usable key.
            return default(RSAParameters);
        }
        if (!isPublicKey && !MatchesAt(keyBlob, privateKeyMagic, 8))
        {
            return default(RSAParameters);
        }

        RSAParameters parameters = default(RSAParameters);
        int startIndex = isPublicKey ? 20 : 8;
        startIndex += 8;
        int length = 4;
        parameters.Exponent = CopyRange(keyBlob, startIndex, length);
        Array.Reverse(parameters.Exponent);
        startIndex += length;
        length = 128;
        parameters.Modulus = CopyRange(keyBlob, startIndex, length);
        Array.Reverse(parameters.Modulus);
        if (isPublicKey)
        {
            return parameters;
        }

        startIndex += length;
        length = 64;
        parameters.P = CopyRange(keyBlob, startIndex, length);
        Array.Reverse(parameters.P);
        startIndex += length;
        length = 64;
        parameters.Q = CopyRange(keyBlob, startIndex, length);
        Array.Reverse(parameters.Q);
        startIndex += length;
        length = 64;
        parameters.DP = CopyRange(keyBlob, startIndex, length);
        Array.Reverse(parameters.DP);
        startIndex += length;
        length = 64;
        parameters.DQ = CopyRange(keyBlob, startIndex, length);
        Array.Reverse(parameters.DQ);
        startIndex += length;
        length = 64;
        parameters.InverseQ = CopyRange(keyBlob, startIndex, length);
        Array.Reverse(parameters.InverseQ);
        startIndex += length;
        length = 128;
        parameters.D = CopyRange(keyBlob, startIndex, length);
        Array.Reverse(parameters.D);
        return parameters;
    }

    /// <summary>
    /// Has no bounds check, so data shorter than offset plus expected.Length throws
    /// IndexOutOfRangeException.
    /// </summary>
    private static bool MatchesAt(byte[] data, byte[] expected, int offset)
    {
        for (int index = 0; index < expected.Length; index++)
        {
            if (data[index + offset] != expected[index])
            {
                return false;
            }
        }
        return true;
    }

    private static bool VerifySignature(RSACryptoServiceProvider rsa, Stream data, byte[] signature)
    {
        SHA1CryptoServiceProvider provider = new SHA1CryptoServiceProvider();
        // Hashes from the stream's current position to its end.
        byte[] hash = provider.ComputeHash(data);
        return rsa.VerifyHash(hash, null, signature);
    }

    /// <summary>
    /// Maps five fixed seeds to fixed results, for example 52 to 10, and returns -1 for every other
    /// seed.
    /// </summary>
    internal static int ComputeStateValue(int seed)
    {
        switch (seed)
        {
            case 41:
                return 6;
            case 49:
                return 7;
            case 51:
                return 4;
            case 52:
                return 10;
            case 53:
                return 0;
            default:
                return -1;
        }
    }
}
