/*
 * Converts a cloud license response into a local license key by copying its scalar fields and
 * adding one info store license, with size quotas, for each entry in the response's details.
 */
using System;
using System.Runtime.CompilerServices;
using Talnelio.Common.Branding;
using Talnelio.Common.License;
using RestSharp;
using Talnelio.Common.SPS2007LicenseService.CloudModels;
namespace Talnelio.Common.CloudLicensingHelper
{
    public class CloudLicensingClassHelper
    {
        /// <summary>
        /// CloudLicense and its details must be non-null: the initializer reads its fields and the
        /// loop enumerates details. A null or empty email becomes an empty string. Evaluation is
        /// always false, the branding is fixed and the counter starts at zero.
        /// </summary>
        public static LicensingServiceLicenseKey GetLocalKeyFromCLoudResponse(CloudLicenseResponseModel CloudLicense)
        {
            EStoreType eStoreType= EStoreType.ContentDB;
            InfoStoreDetails storeDetails;
            InfoStoreLicenseQuotaDetails infoStoreLicenseQuotaDetails;
            LicensingServiceInfoStoreLicense licensingServiceInfoStoreLicense;
            LicensingServiceLicenseKey licensingServiceLicenseKey = new LicensingServiceLicenseKey()
            {
                ClientId = CloudLicense.user_id,
                GenerationDate = CloudLicense.created_on,
                ExpirationDate = CloudLicense.expires_on,
                IsLicenseLocked = CloudLicense.is_locked,
                IsRuleEngineEnabled = CloudLicense.is_rule_engine_allowed,
                LicenseIssuer = CloudLicense.issuer,
                LicenseRequester = CloudLicense.requestor,
                ProductBranding = EProductBranding.Talnelio,
                UID = CloudLicense.license_guid,
                IsEvaluation = false,
                Email = String.IsNullOrEmpty(CloudLicense.email) ? String.Empty : CloudLicense.email,
                IsMigrationAPIEnabled = CloudLicense.is_use_migration,
                rCounter = 0,
                MigrationVerificationExpiresOn= CloudLicense.migration_verification_expires_on,
                IsLocalLicense = CloudLicense.is_local_license,
                MaintenancePeriod = CloudLicense.maintenance_period,
                IsMaintenancePeriodExpired = CloudLicense.is_maintenance_period_expired,
                UserName= CloudLicense.user_name
            };
            foreach (var i in CloudLicense.details)
            {
                // The TryParse result is not checked, so an unrecognized store_type still produces
                // a license entry. On failure, TryParse writes the enum's default value,
                // overwriting the earlier ContentDB.
                Enum.TryParse(i.store_type, out eStoreType);
                storeDetails = InfoStoreDetails.GetStoreDetails(eStoreType, i.ecm_type);
                // Each store's quota is enabled, with the total and remaining sizes copied
                // unchanged from the response.
                infoStoreLicenseQuotaDetails = new InfoStoreLicenseQuotaDetails()
                {
                    IsEnabled = true,
                    TotalSizeQuota = i.total_size,
                    RemainingSizeQuota = i.remaining_size
                };
                licensingServiceInfoStoreLicense = new LicensingServiceInfoStoreLicense()
                {
                    InfoStoreDetails = storeDetails,
                    LicenseDetails = infoStoreLicenseQuotaDetails
                };
                // Entries are added in the order of CloudLicense.details. Duplicate store types
                // are not merged, so each detail adds its own entry.
                licensingServiceLicenseKey.InfoStoreLicenses.Add(licensingServiceInfoStoreLicense);
            }
            return licensingServiceLicenseKey;
        }
    }
    
}
