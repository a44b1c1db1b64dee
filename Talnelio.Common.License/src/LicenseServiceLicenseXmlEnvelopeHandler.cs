/*
 * Wraps a license key in an XML envelope. The envelope holds a readable LicenseDetails section
 * with a Stores list, and a LicenseKey element with the key's bytes compressed, encrypted with the
 * constructor's key and base64-encoded in 60-character lines. Only LicenseKey is decoded on load;
 * the readable details are ignored when reading. WriteLicense builds the XML both for SaveLicense,
 * which writes a temp file, swaps it into place and keeps .bak and .shadow copies, and for
 * GetLicenseXml, which returns it as a string. LoadLicense, LoadLicenseFromFile and
 * LoadKeyFromString all decode the same way.
 */
using System;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.IO;

namespace Talnelio.Common.License
{
    public class LicenseServiceLicenseXmlEnvelopeHandler : LicenseServiceLicenseHandler
    {
        private readonly CryptHelper m_CryptHelper;
        private readonly string m_licenseFile;

        private string LicenseFile { get { return m_licenseFile; } }

        /// <summary>
        /// With an empty file name, LoadKeyFromString and GetLicenseXml still work, but LoadLicense
        /// and SaveLicense need a real path.
        /// </summary>
        public LicenseServiceLicenseXmlEnvelopeHandler(string key) : this(key, string.Empty)
        {
        }

        public LicenseServiceLicenseXmlEnvelopeHandler(string key, string fileName)
        {
            m_CryptHelper = new CryptHelper(key);
            m_licenseFile = fileName;
        }

        public override LicensingServiceLicenseKey LoadLicense()
        {
            string data;
            // A missing file throws from StreamReader here instead of returning null.
            using (StreamReader sr = new StreamReader( LicenseFile) )
            {
                data = sr.ReadToEnd();
            }

            return LoadKeyFromString(data);
        }

        /// <summary>
        /// Works like LoadLicense for any path, decrypting with this instance's key.
        /// </summary>
        public LicensingServiceLicenseKey LoadLicenseFromFile(string fileLocation)
        {
            string data;
            using (StreamReader sr = new StreamReader(fileLocation))
            {
                data = sr.ReadToEnd();
            }

            return LoadKeyFromString(data);
        }

        public override void SaveLicense(LicensingServiceLicenseKey licenseKey)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            settings.Indent = true;
            settings.IndentChars = "\t";

            // File.Replace needs the destination to exist, so the first save creates an empty
            // license file for it to replace.
            if (!File.Exists(LicenseFile))
            {
                new FileStream(LicenseFile, FileMode.Create, FileAccess.Write, FileShare.Write).Close();
            }

            // The XML goes to a .tmp file first; if serialization throws, the exception propagates
            // and the current license file is not modified.
            using (FileStream fs = new FileStream(LicenseFile + ".tmp", FileMode.Create, FileAccess.Write, FileShare.Write))
            {
                using (XmlWriter writer = XmlWriter.Create(fs, settings))
                {
                    WriteLicense(licenseKey, writer);
                }
            }

            // Failures from here on are only logged at LogLevel.Low, so SaveLicense returns
            // normally even if the replace or the shadow copy did not happen.
            try
            {
                //If the license is corrupted we will still have a good shadow
                File.Replace(LicenseFile + ".tmp", LicenseFile, LicenseFile+ ".bak");

                // string.Replace swaps every ".lic" in the path, for example C:\Data\Server.lic
                // becomes C:\Data\Server.shadow.
                string shadowFile = LicenseFile.Replace(".lic", ".shadow");
                // File.Copy does not overwrite by default, so any old shadow is deleted first.
                if (File.Exists(shadowFile))
                    File.Delete(shadowFile);

                File.Copy(LicenseFile, shadowFile);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Low, "LicenseServiceLicenseXmlEnvelopeHandler.SaveLicense_CATEGORY", "LicenseServiceLicenseXmlEnvelopeHandler.SaveLicense", ex);
            }
        }

        /// <summary>
        /// Reverses WriteLicense's encoding: base64 decode, decrypt, decompress, then
        /// LicensingServiceLicenseKey.FromBytes.
        /// </summary>
        public LicensingServiceLicenseKey LoadKeyFromString(string licenseString)
        {
            LicensingServiceLicenseKey licenseKey = null;

            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the document are not
            // fetched.
            doc.XmlResolver = null;
            doc.LoadXml(licenseString);

            XmlNode node = doc.SelectSingleNode("/XmlLicenseFile/LicenseKey");
            // An envelope written for a null key is only an empty XmlLicenseFile element, so it
            // fails here with FormatException.
            if (node == null)
            {
                throw new FormatException("Unable to locate license key for reading.");
            }

            try
            {
                // Convert.FromBase64String skips whitespace, so the line breaks WriteLicense
                // inserts every 60 characters do not need to be removed.
                byte[] buf = Convert.FromBase64String(node.InnerText.Trim());
                buf = m_CryptHelper.Decrypt(buf);
                buf = CompressorHelper.Decompress(buf);

                licenseKey = LicensingServiceLicenseKey.FromBytes(buf);
            }
            catch (Exception ex)
            {
                // A bad base64 string or a failure to decrypt, decompress or parse the key all
                // surface as InvalidDataException, with the cause as the inner exception.
                throw new System.IO.InvalidDataException("License key is not valid.", ex);
            }

            return licenseKey;
        }

        /// <summary>
        /// Returns the same XML that SaveLicense writes, without touching the file system.
        /// </summary>
        public string GetLicenseXml(LicensingServiceLicenseKey licenseKey)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            settings.Indent = true;
            settings.IndentChars = "\t";

            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                WriteLicense(licenseKey, writer);
            }

            return sb.ToString();
        }

        private void WriteLicense(LicensingServiceLicenseKey licenseKey, XmlWriter writer)
        {
            // A null key yields an empty root with no LicenseKey element, which LoadKeyFromString
            // rejects.
            if (licenseKey == null)
            {
                writer.WriteStartElement("XmlLicenseFile");
                writer.WriteEndElement();
                return;
            }

            // The details mirror the key's properties for people reading the file; WriteValue
            // writes the booleans and dates in XML Schema form.
            writer.WriteStartElement("XmlLicenseFile");
            writer.WriteStartElement("LicenseDetails");

            writer.WriteStartElement("ClientId");
            writer.WriteValue(licenseKey.ClientId);
            writer.WriteEndElement();

            writer.WriteStartElement("ExpirationDate");
            writer.WriteValue(licenseKey.ExpirationDate);
            writer.WriteEndElement();

            writer.WriteStartElement("GenerationDate");
            writer.WriteValue(licenseKey.GenerationDate);
            writer.WriteEndElement();

            writer.WriteStartElement("IsLicenseLocked");
            writer.WriteValue(licenseKey.IsLicenseLocked);
            writer.WriteEndElement();

            writer.WriteStartElement("IsRuleEngineEnabled");
            writer.WriteValue(licenseKey.IsRuleEngineEnabled);
            writer.WriteEndElement();

            writer.WriteStartElement("IsMigrationAPIEnabled");
            writer.WriteValue(licenseKey.IsMigrationAPIEnabled);
            writer.WriteEndElement();

            writer.WriteStartElement("IsEvaluation");
            writer.WriteValue(licenseKey.IsEvaluation);
            writer.WriteEndElement();

            writer.WriteStartElement("LicenseIssuer");
            writer.WriteValue(licenseKey.LicenseIssuer);
            writer.WriteEndElement();

            writer.WriteStartElement("LicenseRequester");
            writer.WriteValue(licenseKey.LicenseRequester);
            writer.WriteEndElement();

            writer.WriteStartElement("UID");
            writer.WriteValue(licenseKey.UID);
            writer.WriteEndElement();

            writer.WriteStartElement("Stores");

            foreach (LicensingServiceInfoStoreLicense license in licenseKey.InfoStoreLicenses)
            {
                writer.WriteStartElement("Store");

                // Each store becomes one element, with its type, name and both quotas as
                // attributes.
                writer.WriteAttributeString("StoreType", license.InfoStoreDetails.StoreType.ToString());
                writer.WriteAttributeString("Name", license.InfoStoreDetails.Name);
                writer.WriteAttributeString("TotalSizeQuota", license.LicenseDetails.TotalSizeQuota.ToString());
                writer.WriteAttributeString("RemainingSizeQuota", license.LicenseDetails.RemainingSizeQuota.ToString());

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.WriteStartElement("LicenseKey");

            StringBuilder formattedOutput = new StringBuilder();
            byte[] buf = licenseKey.GetBytes();
            // Compression runs before encryption, and LoadKeyFromString undoes the two steps in
            // reverse order.
            buf = CompressorHelper.Compress(buf);
            buf = m_CryptHelper.Encrypt(buf);
            const int lineWidth = 60;
            int nIdx = 0;
            string value = Convert.ToBase64String(buf);
            // Splits the base64 text into 60-character lines, each ending in a newline. For 130
            // characters, nIdx 0 and 60 each take 60 characters; at nIdx 120 the test 180 < 130
            // fails, so the last 10 characters are taken whole.
            while (nIdx < value.Length)
            {
                if ((nIdx + lineWidth) < value.Length)
                {
                    formattedOutput.AppendLine(value.Substring(nIdx, lineWidth));
                }
                else
                {
                    formattedOutput.AppendLine(value.Substring(nIdx));
                }
                nIdx += lineWidth;
            }
            writer.WriteValue(formattedOutput.ToString());

            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
