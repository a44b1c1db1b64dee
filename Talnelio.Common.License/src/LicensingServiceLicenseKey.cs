using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Talnelio.Common.Branding;
using System.Security.Principal;

namespace Talnelio.Common.License
{
    /// <summary>
    /// Represents a licensing service license key, including the quota details of each licensed infostore.
    /// </summary>
    /// <remarks>
    /// Exceptions thrown:
    ///     InvalidOperationException - If an action was requested while the license is locked.
    ///     InvalidOperationException - If infostore license details do not exist 
    ///                                 (i.e. License instance doesn't have quota details for this infostore).
    ///     InvalidOperationException - If ClearInfoStoreLicense was invoked when infostore license details do not 
    ///                                 exist (i.e. License instance doesn't have quota details for this infostore).
    /// </remarks>
    public partial class LicensingServiceLicenseKey
    {
        #region ctor

        /// <summary>
        /// Initializes the licensing license key.
        /// </summary>
        public LicensingServiceLicenseKey()
        {
            // XmlSerializer also runs this constructor when deserializing, so these defaults stay
            // in place only for elements missing from the XML.
            this.UID = Guid.NewGuid().ToString();
            this.GenerationDate = DateTime.Now;
            // A null identity leaves LicenseIssuer null, and the summary text then prints it as
            // empty.
            if (WindowsIdentity.GetCurrent() != null)
                this.LicenseIssuer = WindowsIdentity.GetCurrent().Name;
            // DateTime.MaxValue marks a license that never expires; IsValid then always returns
            // true and GeneralLicenseDetails prints "Never Expires!".
            this.ExpirationDate = DateTime.MaxValue;
            // XmlSerializer appends deserialized items to this list, so it must exist before
            // deserialization runs.
            this.InfoStoreLicenses = new List<LicensingServiceInfoStoreLicense>();
        }
        #endregion

        /// <summary>
        /// True if the license was issued locally by an end user, 
        /// false if it was issued by a network partner.
        /// </summary>
        public bool IsLocalLicense;

        #region staff

        /// <summary>
        /// Gets the product branding.
        /// </summary>
        public EProductBranding ProductBranding;

        /// <summary>
        /// Gets or sets the client id.
        /// </summary>
        /// <value>
        /// The client id.
        /// </value>
        public string ClientId;

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        /// <value>
        /// The user name.
        /// </value>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the email whom requested the license
        /// </summary>
        public string LicenseRequester;

        /// <summary> 
        /// Gets or sets the expiration date of the license
        /// </summary> 
        public DateTime ExpirationDate;

        /// <summary>
        /// Gets or sets the generation date.
        /// </summary>
        /// <value>
        /// The generation date.
        /// </value>
        public DateTime GenerationDate;

        /// <summary>
        /// Gets or sets verification license expiration date.
        /// </summary>
        /// <value>
        /// Verification license expiration date.
        /// </value>
        public DateTime? MigrationVerificationExpiresOn;

        /// <summary>
        /// Gets or sets the UID.
        /// </summary>
        /// <value>
        /// The UID.
        /// </value>
        public string UID;

        /// <summary>
        /// Gets or sets the maintenance period.
        /// </summary>
        /// <value>
        /// The maintenance period.
        /// </value>
        public DateTime? MaintenancePeriod;

        /// <summary>
        /// Gets or sets the info store licenses, that is, types of licensing per store
        /// </summary>
        /// <value>
        /// The info store licenses.
        /// </value>
        public List<LicensingServiceInfoStoreLicense> InfoStoreLicenses;

        /// <summary>
        /// Gets or sets whether this license has Rule Engine capabilities.
        /// </summary>
        public bool IsRuleEngineEnabled;

        /// <summary>
        /// Gets or sets whether this license has Migration API capabilities.
        /// </summary>
        public bool IsMigrationAPIEnabled;

        /// <summary>
        /// Gets or sets whether this license is an evaluation license
        /// </summary>
        /// <value>
        /// true if this instance is evaluation; otherwise, false.
        /// </value>
        public bool IsEvaluation;

        /// <summary>
        /// Gets or sets the license issuer.
        /// </summary>
        /// <value>
        /// The license issuer.
        /// </value>
        public string LicenseIssuer;
        #endregion

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>
        /// The email.
        /// </value>
        public string Email;

        /// <summary>
        /// License quota
        /// </summary>
        private Dictionary<EStoreType, Dictionary<string, LicensingServiceInfoStoreLicense>> licensingLicenseQuota =
            new Dictionary<EStoreType, Dictionary<string, LicensingServiceInfoStoreLicense>>();

        /// <summary>
        /// Whether this license is locked because it is expired.
        /// </summary>
        public bool IsLicenseLocked;

        /// <summary>
        /// Counts how many actions were performed on this license
        /// </summary>
        public int rCounter;

        /// <summary>
        /// Determines whether this instance has maintenance period expired.
        /// </summary>
        public bool IsMaintenancePeriodExpired;

        #region staff

        /// <summary>
        /// Determines whether this license is valid (has not expired)
        /// </summary>
        /// <returns>
        /// true if license key is valid, otherwise, false
        /// </returns>
        public bool IsValid()
        {
            // The comparison is inclusive and uses local time, so a key is still valid at the
            // exact expiration instant.
            return ExpirationDate >= DateTime.Now;
        }

        /// <summary>
        /// Determines whether this license has verification pass and useable time.
        /// </summary>
        public bool IsMigrationVerificationValid()
        {
            // No verification date means verification never passed, so this returns false rather
            // than treating it as unlimited.
            if (MigrationVerificationExpiresOn == null)
                return false;
            if (MigrationVerificationExpiresOn < DateTime.Now)
                return false;

            return true;
        }

        /// <summary>
        /// Gets the info store license.
        /// </summary>
        /// <param name="infoStoreClassName">Name of the info store class.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public LicensingServiceInfoStoreLicense GetInfoStoreLicense(string infoStoreClassName, EStoreType type)
        {
            // The lookup cache is built lazily on first use and only while it is empty. Later
            // changes to InfoStoreLicenses are not picked up. The cache is private, so it is not
            // serialized, and a key read through FromBytes rebuilds it here.
            if (this.licensingLicenseQuota.Count == 0)
                FillLicenseDictionary();

            // Stores are keyed by type and then by InfoStoreName. A name licensed only for the
            // other store type returns null.
            if (this.licensingLicenseQuota.ContainsKey(type) && this.licensingLicenseQuota[type].ContainsKey(infoStoreClassName))
                return this.licensingLicenseQuota[type][infoStoreClassName];
            return null;
        }

        /// <summary>
        /// Fills the license dictionary.
        /// </summary>
        private void FillLicenseDictionary()
        {
            // Only the Source and Target buckets are created. An entry with any other StoreType
            // would fail the lookup below with KeyNotFoundException.
            this.licensingLicenseQuota[EStoreType.Source] = new Dictionary<string, LicensingServiceInfoStoreLicense>();
            this.licensingLicenseQuota[EStoreType.Target] = new Dictionary<string, LicensingServiceInfoStoreLicense>();

            // Entries keep their list order, so the first entry for a key is the one kept.
            foreach (LicensingServiceInfoStoreLicense licensingServiceInfoStoreLicense in this.InfoStoreLicenses)
            {
                if (this.licensingLicenseQuota[licensingServiceInfoStoreLicense.InfoStoreDetails.StoreType].ContainsKey(licensingServiceInfoStoreLicense.InfoStoreDetails.FullName))
                    continue;

                this.licensingLicenseQuota[licensingServiceInfoStoreLicense.InfoStoreDetails.StoreType].Add(licensingServiceInfoStoreLicense.InfoStoreDetails.InfoStoreName,
                                                                                                     licensingServiceInfoStoreLicense);
            }
        }
        #endregion

        /// <summary>
        /// Gets the quota details for a specific infostore by infostore Name and infostore Type (a given id in the licensed infostore list)
        /// </summary>
        /// <param name="infoStoreClassName">Name of the info store class (for example: LotusNotesIS, FileIS, etc.)</param>
        /// <param name="type">Infostore type</param>
        /// <returns>If the license was found in the licensed infostore list, the quota details. Otherwise, null</returns>
        public InfoStoreLicenseQuotaDetails GetInfoStoreLicenseDetails(string infoStoreClassName, EStoreType type)
        {
            // Returns null instead of throwing when the store is not licensed. PerformAction and
            // CanPerformAction turn that null into InvalidOperationException.
            LicensingServiceInfoStoreLicense licensingServiceInfoStoreLicense = GetInfoStoreLicense(infoStoreClassName, type);

            if (licensingServiceInfoStoreLicense == null)
                return null;
            return licensingServiceInfoStoreLicense.LicenseDetails;
        }

        /// <summary>
        /// Gets the info store details for a specific infostore by infostore name and isType (a given id in the licensed infostore list)
        /// </summary>
        /// <param name="infoStoreClassName">Name of the info store class (for example: LotusNotesIS, FileIS, etc.)</param>
        /// <param name="type">Infostore type</param>
        /// <returns>If the license was found in the licensed infostore list, the information</returns>
        public InfoStoreDetails GetInfoStoreDetails(string infoStoreClassName, EStoreType type)
        {
            LicensingServiceInfoStoreLicense licensingServiceInfoStoreLicense = GetInfoStoreLicense(infoStoreClassName, type);

            if (licensingServiceInfoStoreLicense == null)
                return null;
            return licensingServiceInfoStoreLicense.InfoStoreDetails;
        }

        #region staff

        /// <summary>
        /// Returns current instance as an array of bytes
        /// </summary>
        public byte[] GetBytes()
        {
            // Only public fields and properties are written, including IsLicenseLocked and
            // rCounter. The lock state and action count therefore go with the bytes.
            XmlSerializer serializer = new XmlSerializer(typeof(LicensingServiceLicenseKey));
            MemoryStream memoryStream = new MemoryStream();
            serializer.Serialize(memoryStream, this);
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Create a new instance of Licence using an array of bytes
        /// </summary>
        /// <param name="buffer">byte array buffer</param>
        public static LicensingServiceLicenseKey FromBytes(byte[] buffer)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(LicensingServiceLicenseKey));
            MemoryStream memoryStream = new MemoryStream(buffer);
            // Malformed or non-matching XML makes Deserialize throw InvalidOperationException.
            return (LicensingServiceLicenseKey)serializer.Deserialize(memoryStream);
        }

        /// <summary>
        /// Returns short human readable string presentation of this instance
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            // Any failure, such as an entry with null InfoStoreDetails, keeps whatever text was
            // already built and appends the error marker instead of throwing.
            try
            {
                builder.Append(GeneralLicenseDetails());
                builder.AppendLine();

                var sourceBuilder = new System.Text.StringBuilder();
                var targetBuilder = new System.Text.StringBuilder();
                var sourceSummaryBuilder = new System.Text.StringBuilder();
                var targetSummaryBuilder = new System.Text.StringBuilder();

                // Entries whose StoreType is neither Source nor Target are left out of both
                // sections.
                foreach (LicensingServiceInfoStoreLicense licensingServiceInfoStoreLicense in InfoStoreLicenses)
                {
                    if (licensingServiceInfoStoreLicense.InfoStoreDetails.StoreType == EStoreType.Source)
                    {
                        sourceBuilder.AppendLine(string.Format("* {0} | ", licensingServiceInfoStoreLicense.InfoStoreDetails.FullName) + licensingServiceInfoStoreLicense.TotalSizeQuotaString);
                        sourceSummaryBuilder.AppendLine(string.Format("* {0} | ", licensingServiceInfoStoreLicense.InfoStoreDetails.FullName) + licensingServiceInfoStoreLicense.RemainigSizeQuotaString + " (" + licensingServiceInfoStoreLicense.PercentageOfOriginalRemaining + "%)");
                    }
                    else if (licensingServiceInfoStoreLicense.InfoStoreDetails.StoreType == EStoreType.Target)
                    {
                        targetBuilder.AppendLine(string.Format("* {0} | ", licensingServiceInfoStoreLicense.InfoStoreDetails.FullName) + licensingServiceInfoStoreLicense.TotalSizeQuotaString);
                        targetSummaryBuilder.AppendLine(string.Format("* {0} | ", licensingServiceInfoStoreLicense.InfoStoreDetails.FullName) + licensingServiceInfoStoreLicense.RemainigSizeQuotaString + " (" + licensingServiceInfoStoreLicense.PercentageOfOriginalRemaining + "%)");
                    }
                }
                // Remaining quota is listed before total quota. Within each section, source stores
                // come first, and a lone "*" line separates them from target stores.
                builder.AppendLine();
                builder.AppendLine("* Remaining Quota");
                builder.AppendLine("* Store | Quota");
                builder.Append(sourceSummaryBuilder.ToString());
                builder.AppendLine("*");
                builder.Append(targetSummaryBuilder.ToString());
                builder.AppendLine();
                builder.AppendLine("* Total Quota");
                builder.AppendLine("* Store | Quota");
                builder.Append(sourceBuilder.ToString());
                builder.AppendLine("*");
                builder.Append(targetBuilder.ToString());
            }
            catch
            {
                builder.Append("ERR: Failed to build license object");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Generates a challenge key (incorporating the machine hash)
        /// </summary>
        /// <returns>the generated challenge key</returns>
        public static string GenerateChallengeKey()
        {
            //Create a key based on machine hash representation
            int machineHash = GenerateLocalKey();
            // A random GUID gives a different key on every call for the same machine. Only 32 of
            // its bits carry the hash, plus the version bits.
            Guid tempKey = Guid.NewGuid();
            byte[] bytes = tempKey.ToByteArray();

            //Merge two bits of the machine hash into bits 2 and 5 of every byte
            for (int i = 0; i < bytes.Length; i++)
            {
                // Bits 2 and 5 are cleared first, so OR-ing in the hash bits cannot keep a random
                // 1 in those positions.
                bytes[i] = (byte)(bytes[i] & 219);   // clears bits 2 and 5 (11011011)
                // Each byte consumes two hash bits, the lower into bit 2 and the next into bit 5.
                // Sixteen bytes take exactly all 32 bits of the int. For example, a hash ending in
                // binary 10 puts 0 in bit 2 and 1 in bit 5 of byte 0.
                bytes[i] = (byte)(bytes[i] | (machineHash & 0x01) << 2);
                // The arithmetic shift copies the sign bit of a negative hash in from the top. All
                // 32 original bits are still used before any copied bit would be read.
                machineHash = machineHash >> 1;
                bytes[i] = (byte)(bytes[i] | (machineHash & 0x01) << 5);
                machineHash = machineHash >> 1;
            }

            //The two most significant bits of the first two bytes hold the challenge version
            bytes[0] = (byte)(bytes[0] & 0x3f);   // clears the two most significant bits (00111111)
            // Bits 6 and 7 never overlap bits 2 and 5, so setting the version leaves the embedded
            // hash intact.
            bytes[1] = (byte)(bytes[1] & 0x3f);   // clears the two most significant bits (00111111)
            // Byte 0 has top bits 00 and byte 1 has top bits 10. GetVersionFromChallengeKey reads
            // this as (0 << 2) + 2 = 2, which it reports as "4.5".
            bytes[1] = (byte)(bytes[1] | 0x80);   // sets the most significant bit (10000000)

            // Upper-casing does not affect parsing, since the Guid constructor accepts either
            // case.
            return new Guid(bytes).ToString().ToUpper();
        }

        /// <summary>
        /// Gets the machine hash from challenge key.
        /// </summary>
        /// <param name="challengeKey">The challenge key.</param>
        /// <returns></returns>
        public static int GetMachineHashFromChallengeKey(string challengeKey)
        {
            // A string that is not a GUID makes the Guid constructor throw FormatException.
            Guid key = new Guid(challengeKey);
            byte[] c_bytes = key.ToByteArray();

            int m_hash = 0;
            // The loop walks the bytes from last to first and reads bit 5 before bit 2, reversing
            // GenerateChallengeKey. Byte 0 bit 2 therefore ends up as the lowest bit of the
            // result.
            for (int j = c_bytes.Length - 1; j >= 0; j--)
            {
                // Left shifts simply drop overflow, so after 32 shifts a hash with its top bit set
                // comes back negative, as it was generated.
                m_hash = m_hash << 1;
                m_hash += (c_bytes[j] >> 5) & 0x01;

                m_hash = m_hash << 1;
                m_hash += (c_bytes[j] >> 2) & 0x01;
            }

            return m_hash;
        }
        /// <summary>
        /// GetVersionFromChallengeKey
        /// </summary>
        public static string GetVersionFromChallengeKey(string challengeKey)
        {
            Guid key = new Guid(challengeKey);
            byte[] c_bytes = key.ToByteArray();

            // The top two bits of byte 0 become the high pair of a 4-bit version and those of byte
            // 1 the low pair, giving values 0 to 15.
            c_bytes[0] = (byte)(c_bytes[0] >> 6 << 2);
            c_bytes[1] = (byte)(c_bytes[1] >> 6);
            byte version = (byte)(c_bytes[0] + c_bytes[1]);

            // Only versions 1 and 2 are recognized; every other value is reported as unknown, not
            // as an error.
            if (version == 1)
                return "4.0";
            if (version == 2)
                return "4.5";
            return "Version Unknown";
        }

        /// <summary>
        /// Generates a fallback key from the machine name
        /// </summary>
        /// <returns>the generated fallback key</returns>
        public static int GenerateFallBackKey()
        {
            // This depends on the runtime's string hash, so the same machine name may hash
            // differently under another runtime or bitness.
            return Environment.MachineName.GetHashCode();
        }
        #endregion

        #region license actions

        /// <summary>
        /// Performs given action (provisioning data specifying the action and it likeness
        /// </summary>
        /// <param name="storeDetails">The store details.</param>
        /// <param name="cost">The cost.</param>
        /// <param name="operationType">Type of the operation.</param>
        /// <returns></returns>
        public bool PerformAction(InfoStoreDetails storeDetails, long cost, ELicenseActions operationType)
        {
            bool res = false;

            // A locked license throws here instead of returning false, and the action is not
            // counted.
            if (IsLicenseLocked)
                throw new InvalidOperationException("ERR: You cannot perform this action. License has expired");
            InfoStoreLicenseQuotaDetails licensingLicenseQuota = GetInfoStoreLicenseDetails(storeDetails.InfoStoreName, storeDetails.StoreType);
            // An unlicensed store throws before counting as well, so rCounter covers only calls
            // that reached the quota.
            if (licensingLicenseQuota == null)
                throw new InvalidOperationException("Store doesn't exists on license");

            try
            {
                // Any exception from the quota check or consumption is swallowed and reported as a
                // plain false.
                res = licensingLicenseQuota.CanAddClientToLicense(cost, operationType);
            }
            catch (Exception)
            {
                res = false;
            }

            // Counted whether the action succeeded or not. Interlocked keeps the increment atomic
            // when calls run concurrently.
            System.Threading.Interlocked.Increment(ref this.rCounter);

            return res;
        }

        /// <summary>
        /// Clears the info store license.
        /// </summary>
        /// <param name="infoStoreDetails">The info store details.</param>
        public void ClearInfoStoreLicense(InfoStoreDetails infoStoreDetails)
        {
            // A missing store throws, but failures inside ClearLicense itself are silently
            // ignored.
            InfoStoreLicenseQuotaDetails details = GetInfoStoreLicenseDetails(infoStoreDetails.InfoStoreName, infoStoreDetails.StoreType);
            if (details == null)
                throw new InvalidOperationException("Store doesn't exists on license");

            try
            {
                details.RemoveAllData();
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Determines whether can perform an action.
        /// </summary>
        /// <param name="storeDetails">The store details.</param>
        /// <param name="cost">The cost.</param>
        /// <param name="operationType">Type of the operation.</param>
        /// <returns>
        /// 	<c>true</c> if this instance [can perform action] the specified store details; otherwise, <c>false</c>.
        /// </returns>
        public bool CanPerformAction(InfoStoreDetails storeDetails, long cost, ELicenseActions operationType)
        {
            // Same preconditions as PerformAction, but this only queries. It neither consumes
            // quota nor increments rCounter.
            if (IsLicenseLocked)
                throw new InvalidOperationException("ERR: You cannot perform this action. License has expired");
            InfoStoreLicenseQuotaDetails licensingLicenseQuota = GetInfoStoreLicenseDetails(storeDetails.InfoStoreName, storeDetails.StoreType);
            if (licensingLicenseQuota == null)
                throw new InvalidOperationException("Store doesn't exists on license");
            return licensingLicenseQuota.CanModifyLicenseData(cost, operationType);
        }

        /// <summary>
        /// Invoked when license expires.
        /// </summary>
        public void LockLicense()
        {
            // Locking only sets the flag, and nothing here checks expiry. Only PerformAction and
            // CanPerformAction honour it.
            this.IsLicenseLocked = true;
        }

        /// <summary>
        /// Unlocks the license
        /// </summary>
        public void UnLockLicense()
        {
            this.IsLicenseLocked = false;
        }
        #endregion

        /// <summary>
        /// Generates a text view of current license.
        /// </summary>
        /// <returns>Text view of current license.</returns>
        public String GeneralLicenseDetails()
        {
            String maintenancePeriodStr = null;
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.AppendFormat("License Requester       : {0}\r\n", LicenseRequester);
            builder.AppendFormat("Email                   : {0}\r\n", Email);
            builder.AppendFormat("User Name               : {0}\r\n", UserName);
            builder.AppendFormat("Client Id               : {0}\r\n", ClientId);
            maintenancePeriodStr = "Never Expires!";
            builder.AppendFormat("License Generation Date : {0}\r\n", GenerationDate);
            // Only a real date replaces the "Never Expires!" default, because MaxValue is the
            // no-expiry marker.
            if (ExpirationDate < DateTime.MaxValue)
            {
                maintenancePeriodStr = string.Format("Expires on           : {0}", ExpirationDate);
            }
            // The assembled line is passed as the format string itself, so the text must not
            // contain braces.
            builder.AppendFormat(maintenancePeriodStr + "\r\n");
            builder.AppendFormat("License Verification    : {0}\r\n", !MigrationVerificationExpiresOn.HasValue ? "None" : MigrationVerificationExpiresOn.ToString());
            // " UTC" is appended to the maintenance date as a label only; the value itself is
            // printed without conversion.
            builder.AppendFormat("Maintenance Period      : {0}\r\n", !MaintenancePeriod.HasValue ? "None" : MaintenancePeriod.ToString() + " UTC" + (IsMaintenancePeriodExpired ? " is Expired!" : ""));
            builder.AppendFormat("Rule Engine             : {0}\r\n", IsRuleEngineEnabled);
            builder.AppendFormat("Migration API           : {0}\r\n", IsMigrationAPIEnabled);

            return builder.ToString();
        }

    }

    /// <summary>
    /// Event arguments for a license modification
    /// </summary>
    public class LisenceServiceLicenseModifiedEventArgs : EventArgs { }
}
