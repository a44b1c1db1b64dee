/*
 * Writes a license key to a text file as a cut-and-paste envelope and reads it back. Saving
 * serializes the key, compresses it, encrypts it with the CryptHelper built from the constructor
 * key, Base64-encodes it and wraps the text between divider lines. Loading reverses each step in
 * the opposite order. Both directions share the file path and key given at construction.
 */
using System;
using System.IO;
using System.Text;

namespace Talnelio.Common.License
{
    public class LicenseEnvelopeHandler : LicenseHandler
    {
        private const string LicenseEnvelopeStartTag = "License Start - Cut from here";
        private const string LicenseEnvelopeEndTag = "License End - Cut to here";
        private const string LicenseEnvelopeBaseLinerTag = "===-----------------------------------------===";
        private readonly CryptHelper _cryptHelper;
        private readonly string _licenseFilePath;

        private string LicenseFilePath
        {
            get { return _licenseFilePath; }
        }

        public LicenseEnvelopeHandler(string key, string fileName)
        {
            _cryptHelper = new CryptHelper(key);
            _licenseFilePath = fileName;
        }

        /// <summary>
        /// The finally block closes the reader even when parsing or decryption throws; a missing
        /// file throws from the StreamReader constructor before anything is read.
        /// </summary>
        public override LicenseKey LoadLicense()
        {
            StreamReader sr = null;

            try
            {
                sr = new StreamReader(LicenseFilePath);
                string str = sr.ReadToEnd();
                return LoadKeyFromString(str);
            }
            finally
            {
                if (sr != null)
                    sr.Close();
            }
        }

        public string GetLicenseString(LicenseKey licenseKey)
        {
            byte[] licBytes = licenseKey.GetBytes();
            licBytes = CompressorHelper.Compress(licBytes);
            licBytes = _cryptHelper.Encrypt(licBytes);
            string licString = Convert.ToBase64String(licBytes);
            var sb = new StringBuilder();
            sb.AppendLine("License Start - Cut from here");
            sb.AppendLine("===-----------------------------------------===");
            int i = 0;

            // Splits the Base64 text into 60-character lines, so 130 characters give lines of 60,
            // 60 and 10.
            while (i < licString.Length)
            {
                if (i + 60 < licString.Length)
                    sb.AppendLine(licString.Substring(i, 60));
                else
                    sb.AppendLine(licString.Substring(i));

                i += 60;
            }

            sb.AppendLine("===-----------------------------------------===");
            sb.AppendLine("License End - Cut to here");
            return sb.ToString();
        }

        public override void SaveLicense(LicenseKey licenseKey)
        {
            string licString = GetLicenseString(licenseKey);
            StreamWriter sw = null;

            try
            {
                sw = new StreamWriter(LicenseFilePath);
                sw.Write(licString);
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }
        }

        /// <summary>
        /// Splitting on the divider must yield exactly three parts: the start-tag header, the
        /// Base64 body and the end-tag footer. Any other count, such as from a missing or extra
        /// divider, throws FormatException.
        /// </summary>
        protected LicenseKey LoadKeyFromString(string licenseString)
        {
            string[] lines = licenseString.Split(new[]{"===-----------------------------------------==="}, StringSplitOptions.None);

            if (lines == null || lines.Length != 3)
                throw new FormatException("General License Exception");

            // Trim drops the surrounding line breaks, and FromBase64String skips the ones between
            // the 60-character lines.
            byte[] licenseBytes = Convert.FromBase64String(lines[1].Trim());
            licenseBytes = _cryptHelper.Decrypt(licenseBytes);
            licenseBytes = CompressorHelper.Decompress(licenseBytes);
            return LicenseKey.FromBytes(licenseBytes);
        }
    }
}
