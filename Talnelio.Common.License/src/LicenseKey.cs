/*
 * Represents a product license and answers what it allows: whether it has expired, which
 * information stores and extractors are enabled, how many items a store may handle, and how many
 * operations remain. A new key starts with unlimited defaults, UpdateFromKey merges a newer key
 * into it, and GetBytes and FromBytes turn it into XML bytes and back. The operation count treats
 * int.MaxValue as unlimited. DecreaseOperation uses up one operation and then calls
 * LicenseManager.SaveKey. The static helpers build a challenge key by hiding the 32 bits from
 * GenerateLocalKey and some version bits inside a GUID, and they read both back out.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.Cryptography;
using Talnelio.Common.Branding;
using Talnelio.Common;

namespace Talnelio.Common.License
{
    public partial class LicenseKey
    {
        public EProductBranding ProductBranding;

        private bool _IsEvaluationVersion;

        private bool _IsExtractorsEval;

        private bool _IsRemoteEval;

        /// <summary>
        /// Holds the operation count, where int.MaxValue means unlimited. UpdateFromKey, ToString
        /// and DecreaseOperation all test for that value.
        /// </summary>
        private int _NumberOfOperations;

        public string ClientId;

        /// <summary>
        /// DateTime.MaxValue means the key never expires. ToString prints "Never" for it, and
        /// IsValid can then never fail.
        /// </summary>
        public DateTime ExpirationDate;

        public DateTime GenerationDate;

        public string ID;

        /// <summary>
        /// Each entry pairs InfoStoreDetails (name, store type, Id, exporter class names) with
        /// LicenseDetails (enabled flag, quotas). The lookup methods scan it in order, and the
        /// first matching entry decides.
        /// </summary>
        public List<InfoStoreLicense> InfoStoreLicenses;

        public bool IsRuleEngineEnabled;

        public bool IsWaterMark;

        public string LicenseIssuer;

        public string LicenseRequester;

        /// <summary>
        /// The defaults make an unlimited, non-expiring key: a fresh GUID as the ID, the current
        /// time, and the current Windows account as the issuer. The value 2147483647 is
        /// int.MaxValue, so the operation count starts at unlimited.
        /// </summary>
        public LicenseKey()
        {
            this.ID = Guid.NewGuid().ToString();
            this.GenerationDate = DateTime.Now;
            if (WindowsIdentity.GetCurrent() != null)
            {
                this.LicenseIssuer = WindowsIdentity.GetCurrent().Name;
            }
            this.ExpirationDate = DateTime.MaxValue;
            this.InfoStoreLicenses = new List<InfoStoreLicense>();
            this.NumberOfOperations = 2147483647;
        }

        public bool IsExtractorsEval
        {
            get
            {
                return this._IsExtractorsEval;
            }
            set
            {
                this._IsExtractorsEval = value;
            }
        }

        public bool IsRemoteEval
        {
            get
            {
                return this._IsRemoteEval;
            }
            set
            {
                this._IsRemoteEval = value;
            }
        }

        public bool IsEvaluationVersion
        {
            get
            {
                return this._IsEvaluationVersion;
            }
            set
            {
                this._IsEvaluationVersion = value;
            }
        }

        public int NumberOfOperations
        {
            get
            {
                return this._NumberOfOperations;
            }
            set
            {
                this._NumberOfOperations = value;
            }
        }

        /// <summary>
        /// Wraps IsValid for callers that want an exception instead of a bool.
        /// </summary>
        public void Validate()
        {
            if (!this.IsValid())
            {
                throw new ApplicationException("Invalid license key.");
            }
        }

        /// <summary>
        /// Only the expiry is checked, against local time. A key with zero operations left still
        /// counts as valid here.
        /// </summary>
        public bool IsValid()
        {
            if (this.ExpirationDate < System.DateTime.Now)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the enabled flag of the first entry whose name and store type both match, and
        /// false if none match. The SharePoint 2001 source is refused in a 64-bit process
        /// (IntPtr.Size is 8), but that check runs inside the loop, so it only applies when the
        /// list has at least one entry.
        /// </summary>
        public bool IsHasInfoStoreLicense(EStoreType storeType, string infoStoreClassName)
        {
            foreach (InfoStoreLicense isl in this.InfoStoreLicenses)
            {
                if (infoStoreClassName == InfoStoreDetails.SourceSharePoint2001.InfoStoreName)
                {
                    if (System.IntPtr.Size == 8)
                    {
                        return false;
                    }
                }
                if (isl.InfoStoreDetails.InfoStoreName == infoStoreClassName)
                {
                    if (isl.InfoStoreDetails.StoreType == storeType)
                    {
                        return isl.LicenseDetails.IsEnabled;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// An extractor matches an entry through either its single ExporterClassName or its list of
        /// ExporterClassNames. The first matching entry's enabled flag is the answer.
        /// </summary>
        public bool IsAllowedExtractor(string extractorTypeName)
        {
            foreach (InfoStoreLicense isl in this.InfoStoreLicenses)
            {
                if (isl.InfoStoreDetails.ExporterClassName == extractorTypeName)
                {
                    return isl.LicenseDetails.IsEnabled;
                }
                if (isl.InfoStoreDetails.ExporterClassNames.Contains(extractorTypeName))
                {
                    return isl.LicenseDetails.IsEnabled;
                }
            }
            return false;
        }

        /// <summary>
        /// Falls back to 2 items when no entry matches or the licensed count is zero or negative.
        /// For example, NumberOfItems 0 gives 2, and 500 gives 500.
        /// </summary>
        public long GetLicenseNumberOfItems(string infoStoreClassName, EStoreType type)
        {
            InfoStoreLicenseDetails isld = this.GetInfoStoreLicenseDetails(infoStoreClassName, type);
            if (isld != null && isld.NumberOfItems > 0)
                return isld.NumberOfItems;
            else
                return 2L;
        }

        /// <summary>
        /// Returns the LicenseDetails object itself, not a copy, so changes made by the caller
        /// affect this key. Returns null when no entry matches.
        /// </summary>
        public InfoStoreLicenseDetails GetInfoStoreLicenseDetails(string infoStoreClassName, EStoreType type)
        {
            foreach (InfoStoreLicense isl in this.InfoStoreLicenses)
            {
                if (isl.InfoStoreDetails.StoreType == type)
                {
                    if (isl.InfoStoreDetails.InfoStoreName == infoStoreClassName)
                    {
                        return isl.LicenseDetails;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A key that has already expired is ignored completely, so an expired key can never
        /// overwrite the current one.
        /// </summary>
        public void UpdateFromKey(LicenseKey otherKey)
        {
            if (!otherKey.IsValid())
                return;
            this.ClientId = otherKey.ClientId;
            this.LicenseRequester = otherKey.LicenseRequester;
            this.IsEvaluationVersion = otherKey.IsEvaluationVersion;
            this.IsWaterMark = otherKey.IsWaterMark;
            this.ID = otherKey.ID;
            this.IsRuleEngineEnabled = otherKey.IsRuleEngineEnabled;
            this.ExpirationDate = otherKey.ExpirationDate;
            this.IsExtractorsEval = otherKey.IsExtractorsEval;
            this.LicenseIssuer = otherKey.LicenseIssuer;
            // Operation counts are added together, with int.MaxValue as unlimited. Either side
            // being unlimited decides the result. For example, 100 plus 50 gives 150, and a sum
            // that reaches int.MaxValue is capped at int.MaxValue - 1 so that it stays finite.
            if (otherKey.NumberOfOperations != int.MaxValue)
            {
                if (this.NumberOfOperations == int.MaxValue)
                {
                    this.NumberOfOperations = otherKey.NumberOfOperations;
                }
                else
                {
                    if ((this.NumberOfOperations + otherKey.NumberOfOperations) < int.MaxValue)
                    {
                        this.NumberOfOperations += otherKey.NumberOfOperations;
                    }
                    else
                    {
                        this.NumberOfOperations = int.MaxValue - 1;
                    }
                }
            }
            else
            {
                this.NumberOfOperations = int.MaxValue;
            }
            this.GenerationDate = otherKey.GenerationDate;
            this.IsRemoteEval = otherKey.IsRemoteEval;
            // Takes a snapshot of the current entries before the merge. Every entry that gets
            // matched is removed from the snapshot, so whatever is left afterwards is an old store
            // the new key no longer lists. Entries added from otherKey are not in the snapshot and
            // survive.
            List<InfoStoreLicense> tmp_toRemove = new List<InfoStoreLicense>(this.InfoStoreLicenses);
            foreach (InfoStoreLicense otherLicense in otherKey.InfoStoreLicenses)
            {
                bool added = false;
                foreach (InfoStoreLicense thisLicense in this.InfoStoreLicenses)
                {
                    // Entries are matched by InfoStoreDetails.Id. Flags and exporter names are
                    // taken from the other key, while quotas and item counts are added together.
                    if (thisLicense.InfoStoreDetails.Id == otherLicense.InfoStoreDetails.Id)
                    {

                        thisLicense.LicenseDetails.IsEnabled = otherLicense.LicenseDetails.IsEnabled;

                        // Size quota follows the same rule as the operation count, with
                        // long.MaxValue as unlimited. A finite sum is kept only if it is below
                        // int.MaxValue, and otherwise it becomes long.MaxValue - 1.
                        if (otherLicense.LicenseDetails.SizeQuota == long.MaxValue)
                        {
                            thisLicense.LicenseDetails.SizeQuota = long.MaxValue;
                        }
                        else if (thisLicense.LicenseDetails.SizeQuota == long.MaxValue)
                        {
                            thisLicense.LicenseDetails.SizeQuota = otherLicense.LicenseDetails.SizeQuota;
                        }
                        else
                        {
                            if ((ulong)(thisLicense.LicenseDetails.SizeQuota + otherLicense.LicenseDetails.SizeQuota) < int.MaxValue)
                            {
                                thisLicense.LicenseDetails.SizeQuota += otherLicense.LicenseDetails.SizeQuota;
                            }
                            else
                            {
                                thisLicense.LicenseDetails.SizeQuota = long.MaxValue - 1;
                            }
                        }
                        thisLicense.LicenseDetails.IsEvaluation = otherLicense.LicenseDetails.IsEvaluation;

                        if (otherLicense.LicenseDetails.NumberOfItems == long.MaxValue)
                        {
                            thisLicense.LicenseDetails.NumberOfItems = long.MaxValue; //We deal with infinity
                        }
                        else if (thisLicense.LicenseDetails.NumberOfItems == long.MaxValue)
                        {
                            thisLicense.LicenseDetails.NumberOfItems = otherLicense.LicenseDetails.NumberOfItems;//We deal with infinity
                        }
                        else if ((ulong)(thisLicense.LicenseDetails.NumberOfItems + otherLicense.LicenseDetails.NumberOfItems) < int.MaxValue)
                        {
                            thisLicense.LicenseDetails.NumberOfItems += otherLicense.LicenseDetails.NumberOfItems;
                        }
                        else
                        {
                            thisLicense.LicenseDetails.NumberOfItems = long.MaxValue - 1;
                        }

                        thisLicense.InfoStoreDetails.ExporterClassName = otherLicense.InfoStoreDetails.ExporterClassName;
                        tmp_toRemove.Remove(thisLicense);
                        added = true;
                        thisLicense.InfoStoreDetails.SetExporterClassNames(otherLicense.InfoStoreDetails.ExporterClassNames);
                        break;
                    }
                }
                // A store that only the other key has is appended as that same object.
                if (!added)
                    this.InfoStoreLicenses.Add(otherLicense);
            }
           // Removal happens after the loops, so the list is not changed while the merge is still
           // going through it.
           foreach (InfoStoreLicense remove in tmp_toRemove)
                InfoStoreLicenses.Remove(remove);
        }

        /// <summary>
        /// XmlSerializer writes the public fields and the read/write properties. The private flags
        /// therefore go out through their properties, and FromBytes reads them back in the same
        /// way.
        /// </summary>
        public byte[] GetBytes()
        {
            XmlSerializer xs = new XmlSerializer(typeof(LicenseKey));
            MemoryStream stream = new MemoryStream();
            xs.Serialize(stream, this);
            return stream.ToArray();
        }

        public static LicenseKey FromBytes(byte[] buffer)
        {
            XmlSerializer xs = new XmlSerializer(typeof(LicenseKey));
            MemoryStream stream = new MemoryStream(buffer);
            return (LicenseKey)xs.Deserialize(stream);
        }

        /// <summary>
        /// If formatting throws, the catch adds an error note after whatever text was already
        /// built, so the method still returns a string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
               sb.AppendFormat("Generation date: {0}", this.GenerationDate);
                sb.AppendFormat("License Issuer: {0}", this.LicenseIssuer);
                sb.AppendFormat("License Requester: {0}", LicenseRequester);
                sb.AppendFormat("Client ID: {0}", this.ClientId);
                sb.AppendLine();
                sb.AppendLine();

                // DateTime.MaxValue is shown as "Never" and int.MaxValue operations as
                // "Unlimited", matching the meaning the rest of the class gives these values.
                if (this.ExpirationDate < DateTime.MaxValue)
                    sb.AppendLine(string.Format("Expiration date: {0}", this.ExpirationDate));
                else
                    sb.AppendLine("Expiration Date: Never");

                sb.AppendFormat("Rule Engine is enabled: {0}", this.IsRuleEngineEnabled);
                sb.AppendLine();

                if (this.NumberOfOperations != int.MaxValue)
                    sb.AppendFormat("Number of operations: {0}", this.NumberOfOperations);
                else
                    sb.AppendLine("Number of operations: Unlimited");

                sb.AppendLine();
                if (this.IsExtractorsEval || this.IsRemoteEval || this.IsWaterMark || this.IsEvaluationVersion)
                {
                    sb.AppendLine("Properties:");
                    if (this.IsEvaluationVersion)
                        sb.AppendLine("  Evaluation License");
                    if (this.IsRemoteEval)
                        sb.AppendLine("  Remote Evaluation");
                    if (this.IsExtractorsEval)
                        sb.AppendLine("  All the extractors are in evaluation");
                }

                StringBuilder source = new StringBuilder();
                StringBuilder target = new StringBuilder();
                // Store licenses are grouped by store type into separate builders, then printed
                // under "Source:" and "Target:" headings. Types that are neither Source nor Target
                // are left out.
                foreach (InfoStoreLicense license in this.InfoStoreLicenses)
                {
                    if (license.InfoStoreDetails.StoreType == EStoreType.Source)
                    {
                        source.AppendLine("Source: " + license.ToString());
                    }
                    else if (license.InfoStoreDetails.StoreType == EStoreType.Target)
                    {
                        target.AppendLine("Source: " + license.ToString());
                    }
                }
                sb.AppendLine();
                sb.AppendLine("Source:");
                sb.Append(source.ToString());
                sb.AppendLine();
                sb.AppendLine("Target:");
                sb.Append(target.ToString());
            }
            catch
            {
                sb.Append("There is an error with the license file");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds a GUID whose bits 2 and 5 carry the local key, two bits per byte. The 16 bytes
        /// hold all 32 bits: byte i stores bit 2i in bit 2 and bit 2i+1 in bit 5.
        /// </summary>
        public static string GenerateChallengeKey()
        {

            int localKey = GenerateLocalKey();
            Guid g = System.Guid.NewGuid();
            byte[] bytes = g.ToByteArray();

            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)(bytes[i] & 0xDB); //clears 32 and 4 (making room for the local key)
                bytes[i] = (byte)(bytes[i] | ((localKey & 1) << 2));
                localKey >>= 1;
                bytes[i] = (byte)(bytes[i] | ((localKey & 1) << 5));
                localKey >>= 1;
            }

            // The top two bits of bytes 0 and 1 carry the version that GetVersionFromChallengeKey
            // reads. Clearing byte 0 and setting only bit 7 of byte 1 gives byte 0 a contribution
            // of 0 and byte 1 a contribution of 2.
            bytes[0] = (byte)(bytes[0] & 0x3F); //clear top two bits
            bytes[1] = (byte)(bytes[1] & 0x3F); //clear top two bits
            bytes[1] = (byte)(bytes[1] | 0x80); //set top bit

            Guid ret = new Guid(bytes);
            // Guid parsing ignores case, so the upper-case text still round-trips through new
            // Guid(challengeKey).
            return ret.ToString().ToUpper();
        }

        /// <summary>
        /// Undoes GenerateChallengeKey by walking the bytes from last to first, reading bit 5 and
        /// then bit 2 of each. Byte 15 therefore ends up as the top two bits, and byte 0's bit 2
        /// becomes bit 0. The version bits sit in bits 6 and 7, so they do not disturb the result.
        /// </summary>
        public static int GetMachineHashFromChallengeKey(string challengeKey)
        {
            int sum = 0;
            Guid g = new Guid(challengeKey);
            byte[] bytes = g.ToByteArray();

            for (int i = bytes.Length - 1; i >= 0; i--)
            {
                sum <<= 1;
                sum += (((int)bytes[i]) >> 5) & 1; //read 32
                sum <<= 1;
                sum += (((int)bytes[i]) >> 2) & 1; //read 4
            }
            return (int)sum;
        }

        public static string GetVersionFromChallengeKey(string challengeKey)
        {
            Guid g = new Guid(challengeKey);
            byte[] bytes = g.ToByteArray();

            // Byte 0's top two bits become bits 2 and 3, and byte 1's top two bits become bits 0
            // and 1. This gives v from 0 to 15. For a key from GenerateChallengeKey, v is 0 + 2 =
            // 2.
            bytes[0] = (byte)(((byte)(((byte)(bytes[0])) >> 6)) << 2);
            bytes[1] = (byte)(bytes[1] >> 6);

            byte v = (byte)((bytes[0]) + (bytes[1]));
            // Only 1 and 2 have their own names, and every other value of v falls through to the
            // last name.
            if (v == 1)
                return "Talnelio Pro";
            else if (v == 2)
                return "Talnelio Vault";
            return "Talnelio Deploy";
        }

        /// <summary>
        /// Returns false once the count is zero or below and does not change it. An unlimited count
        /// is left as it is and still returns true, so only finite counts are decremented and
        /// saved.
        /// </summary>
        public bool DecreaseOperation()
        {
            int result;
            if (this.NumberOfOperations <= 0)
            {
                return false;
            }
            if (this.NumberOfOperations < int.MaxValue)
            {
                result = this.NumberOfOperations;
                this.NumberOfOperations = result - 1;
                // The reduced count is saved through LicenseManager.SaveKey.
                LicenseManager.SaveKey();
            }
            return true;
        }
    }

}
