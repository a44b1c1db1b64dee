/*
 * Reads license state from the licensing service through LicenseServiceClient and turns it into
 * simple values for callers. The private _license property fetches a fresh license key on every
 * read and reuses the client's cached proxy. A null key, meaning the service returned no license
 * XML, maps to a fixed fallback in each property. A failed call throws instead. GetLicenseDetail
 * first drops the cached proxy, then parses the returned license XML into a details object with
 * per-store quotas. If the service call fails, it shows LicensingMessageBox and returns null.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.Common.License;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.Common.ServiceClientManager;

namespace Talnelio.Common.ServiceClientManager
{
    /// <summary>
    /// Reads license information from the licensing service.
    /// </summary>
    public static class LicenseHelper
    {
        /// <summary>
        /// get hold of the license.
        /// </summary>
        private static LicensingServiceLicenseKey _license
        {
            // Each read makes a new GetLicenseDetails round trip. initCache false keeps the
            // client's cached proxy, and retry true lets the client rebuild the proxy once after a
            // communication failure before giving up.
            get
            {
                try
                {
                    GetLicenseDetailsRequest request = new GetLicenseDetailsRequest();
                    request.initCache = false;
                    return LicenseServiceClient.GetLicenseKey(request, true);
                }
                catch (Exception ex)
                {
                    // A failure is logged and rethrown with the original as its inner exception,
                    // so the getters below propagate it instead of returning their null fallbacks.
                    Log.WriteLine(LogLevel.Low, typeof(LicenseHelper).Name, "Failed to get license from licensing service", ex);
                    throw new Exception("Failed getting license , Make sure licensing service is running.", ex);
                }
            }
        }
        /// <summary>
        /// Get the license details
        /// </summary>
        /// <returns>Licensing Details</returns>
        public static LicensigServiceLicenseDetails GetLicenseDetail()
        {
            // Stays null on any failure, and that null is what callers receive.
            LicensigServiceLicenseDetails result = null;

            try
            {
                GetLicenseDetailsRequest request = new GetLicenseDetailsRequest();
                // initCache true makes the client discard its cached proxy first. retryOnException
                // false means a communication failure is not retried and falls into the outer
                // catch.
                request.initCache = true;
                GetLicenseDetailsResponse response = LicenseServiceClient.GetLicenseDetails(request, false);
                XmlDocument XDoc = new XmlDocument();
                XDoc.LoadXml(response.licenseXml);
                // The path starts with //, so it is searched from the document root whatever the
                // context element is. A license without this node yields null, not an exception.
                XmlNode GeneralDetails = XDoc.DocumentElement.SelectSingleNode("//License/Details");
                if (GeneralDetails != null)
                {
                    try
                    {
                        List<LicenseStore> storages = new List<LicenseStore>();
                        // If the Stores node is absent, x is null and the loop throws. The inner
                        // catch then leaves result null without showing a dialog or writing a log.
                        XmlNode x = XDoc.DocumentElement.SelectSingleNode("//License/Details/Stores");
                        for (int i=0;i<x.ChildNodes.Count; i++)
                        {
                            XmlNode s = x.ChildNodes[i];
                            try
                            {
                                // A store missing any of the four attributes, or whose quota does
                                // not parse as a number in the current culture, is skipped by the
                                // empty catch, and the remaining stores are still read.
                                LicenseStore st = new LicenseStore()
                                {
                                    StoreLocation = s.Attributes["Location"].Value.ToString(),
                                    ECMName = s.Attributes["Name"].Value.ToString(),
                                    TotalSizeQuota = GetLicenseQuotaSize(Convert.ToDouble(s.Attributes["TotalSizeQuota"].Value)),
                                    RemainingSizeQuota = GetLicenseQuotaSize(Convert.ToDouble(s.Attributes["RemainingSizeQuota"].Value))
                                };
                                storages.Add(st);
                            }
                            catch { }

                        }
                        // Dates are parsed with the current culture. Any missing child node or bad
                        // date leaves result null through the empty catch.
                        result = new LicensigServiceLicenseDetails
                        {
                            ClientId = GeneralDetails.SelectSingleNode("./ClientId").InnerText,
                            ExpirationDate = Convert.ToDateTime(GeneralDetails.SelectSingleNode("./ExpirationDate").InnerText),
                            GenerationDate = Convert.ToDateTime(GeneralDetails.SelectSingleNode("./GenerationDate").InnerText),
                            LicenseIsLocked = GeneralDetails.SelectSingleNode("./LicenseIsLocked").InnerText,
                            LicenseIssuer = GeneralDetails.SelectSingleNode("./LicenseIssuer").InnerText,
                            LicenseRequester = GeneralDetails.SelectSingleNode("./LicenseRequester").InnerText,
                            UID = GeneralDetails.SelectSingleNode("./UID").InnerText,
                            LisenceStorage = storages
                        };
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                // Reached only for failures in the service call or in loading the XML. The
                // configured service address goes into the dialog's "pointed to" box beside the
                // error message. Null details make the dialog show its error rows, and ShowDialog
                // blocks until the user closes it.
                string configPath = WCFHelper.GetConfigurationPath();
                string port = WCFHelper.GetAddressConfiguration("Talnelio.Common.SPS2007LicenseService.ILicensingService", configPath);
                LicensingMessageBox lmb = new LicensingMessageBox(null, port, ex.Message.ToString());
                lmb.ShowDialog();
                Log.WriteLine(LogLevel.Low, typeof(LicenseHelper).Name, "Failed to get license detail from licensing service", ex);
            }
            return result;
        }

        /// <summary>
        /// Get hold of the license
        /// </summary>
        /// <returns>Licensing Keys</returns>
        public static LicensingServiceLicenseKey GetLicense()
        {
            // Every call contacts the service. A null result means the service returned no license
            // XML.
            return _license;
        }
       /// <summary>
       /// Check if licensing service contains license.
       /// </summary>
       /// <returns>true if license file is available</returns>
        public static bool IsLicenseAvailable
        {
            get
            {
                // Null means the service returned no license XML. An unreachable service throws
                // from _license rather than returning false.
                if (_license == null)
                    return false;
                return true;                
            }
        }
        /// <summary>
        /// Check if SLS license expired
        /// </summary>
        /// <returns>true if license expired</returns>
        public static bool LicenseExpired
        {
            get
            {
                // Read once so that the null check and IsValid both use the same key.
                var license = _license;

                if (license == null)
                    return true;

                return !license.IsValid();
            }
        }

        /// <summary>
        /// Return SLS license expiration date
        /// </summary>
        /// <returns>License Expiration Date</returns>
        public static DateTime LicenseExpiryDate
        {
            get
            {
                var license = _license;

                if (license == null)
                    return DateTime.Now.AddDays(-1);

                return license.ExpirationDate;
            }
        }

        /// <summary>
        /// Check if license contain Migration API
        /// </summary>
        /// <returns>true/false</returns>
        public static bool IsMigrationAPIEnabled
        {
            get
            {
                LicensingServiceLicenseKey l = _license;
                if (l == null)
                    return false;

                return l.IsMigrationAPIEnabled;
            }
        }

        /// <summary>
        /// Check if license contain RuleEngine API
        /// </summary>
        /// <returns>true/false</returns>
        public static bool IsRuleEngineEnabled
        {
            get
            {
                LicensingServiceLicenseKey l = _license;
                if (l == null)
                    return false;

                return l.IsRuleEngineEnabled;
            }
        }

        /// <summary>
        /// Check if the license is an evaluation license
        /// </summary>
        public static bool IsEvalVersion
        {
            get
            {
                var license = _license;
                if (license == null)
                    return false;
                return license.IsEvaluation;
            }
        
        }

        // Get licensed InfoStore flag
        public static bool IsHasInfoStoreLicense(EStoreType storeType, string infoStoreClassName)
        {
            // This read sits outside the try, so a service failure still throws. Only errors while
            // walking the entries are swallowed and turned into false.
            LicensingServiceLicenseKey l = _license;
            if (l == null)
                return false;
            try
            {
                foreach (LicensingServiceInfoStoreLicense v in l.InfoStoreLicenses)
                {
                    // unsupported stores.
                    if (infoStoreClassName == InfoStoreDetails.SourceSharePoint2001.InfoStoreName && IntPtr.Size == 8)
                    {
                        // This test does not depend on v, so in a 64-bit process (IntPtr.Size 8)
                        // that store name returns false at the first entry. With no entries the
                        // loop never runs and the result is false anyway.
                        return false;
                    }

                    // The first entry matching both store name and store type decides the result.
                    // Later duplicates are never looked at.
                    if (v.InfoStoreDetails.InfoStoreName == infoStoreClassName && v.InfoStoreDetails.StoreType == storeType)
                        return v.LicenseDetails.IsEnabled;
                }
            }
            catch(Exception ) 
            {}

            return false;
        }
        /// <summary>
        /// Get license string
        /// </summary>
        public static string LicenseString
        {
            get
            {
                var license = _license;
                // A null key gives an empty string; otherwise the key's own ToString form is
                // returned.
                if (license == null)
                    return string.Empty;

                return license.ToString();
            }
        }

        /// <summary>
        /// Get Remote Server Evaluation License status.
        /// </summary>
        public static bool IsRemoteEvalVersion
        {
            get
            {
                // Fixed at false; no license is read.
                return false;
            }
        }

         /// <summary>
        /// Get Extractors Evaluation License status.
        /// </summary>
       

        public static bool IsExtractorsEvalVersion
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Method to calculate the quota size interms of KB,MB or GB
        /// </summary>
        /// <param name="SizeQuota">size in bytes</param>
        /// <returns>size in GB or MB or KB </returns>
        private static string GetLicenseQuotaSize(double SizeQuota)
        {
            // Each threshold sits at two of the unit (2 GiB, 2 MiB, 2 KiB), so the larger unit is
            // used only above two of it. For example, 5,000,000 bytes is below 2 GiB but above 2
            // MiB, giving 5000000 / 1048576 = 4.77MB. Numbers use the UI culture's decimal
            // separator.
            if(SizeQuota > 2.147483648e+9)
            {
                // Rounds to two decimals with banker's rounding. Exactly 2147483648 bytes is not
                // above the threshold, so it falls through and prints as 2048MB.
                return string.Format(CultureInfo.CurrentUICulture, "{0}GB", Math.Round(SizeQuota / 1.073741824e+9, 2, MidpointRounding.ToEven));
            }
            else if(SizeQuota > 2.097152e+6)
            {
                return string.Format(CultureInfo.CurrentUICulture, "{0}MB", Math.Round(SizeQuota / 1.048576e+6, 2, MidpointRounding.ToEven));
            }
            else if(SizeQuota >  0x800)
            {
                return string.Format(CultureInfo.CurrentUICulture, "{0}KB", Math.Round((SizeQuota / 1024), 2, MidpointRounding.ToEven));
            }
            else
            {
                // Values of 2048 or less, including zero and negatives, are printed unrounded with
                // the Byte suffix.
                return string.Format(CultureInfo.CurrentUICulture, "{0}Byte", SizeQuota);
            }
        }
    }
}
