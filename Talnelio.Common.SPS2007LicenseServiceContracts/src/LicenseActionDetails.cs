/*
 * DataContract for one license action: the action kind, its size, a needToCheckLS flag, and source
 * and target store details held as strings. Only the string and scalar fields are serialized. The
 * InfoStoreDetails properties parse those strings on first read through
 * InfoStoreDetails.GetStoreDetails and cache the result.
 */
using System.Runtime.Serialization;
using Talnelio.Common.License;

namespace Talnelio.Common.SPS2007LicenseService
{
    [DataContract]
    public class LicenseActionDetails
    {
        [DataMember]
        public long actionSize;

        [DataMember]
        public ELicenseActions action;

        [DataMember]
        public string sourceStoreDetailsStr;

        [DataMember]
        public string targetStoreDetailsStr;

        [DataMember]
        public bool needToCheckLS;

        private InfoStoreDetails sourceStoreDetails;
        /// <summary>
        /// The parsed value is cached, so a later change to sourceStoreDetailsStr is not reflected;
        /// if parsing yields null, it is retried on the next read. TargetStoreDetails behaves the
        /// same way.
        /// </summary>
        public InfoStoreDetails SourceStoreDetails
        {
            get
            {
                if(sourceStoreDetails == null)
                {
                    sourceStoreDetails = InfoStoreDetails.GetStoreDetails(sourceStoreDetailsStr);
                }
                return sourceStoreDetails;
            }
        }

        private InfoStoreDetails targetStoreDetails;
        public InfoStoreDetails TargetStoreDetails
        {
            get
            {
                if (targetStoreDetails == null)
                {
                    targetStoreDetails = InfoStoreDetails.GetStoreDetails(targetStoreDetailsStr);
                }
                return targetStoreDetails;
            }
        }


        private static LicenseActionDetails empty;
        /// <summary>
        /// Builds one shared instance on first use, with needToCheckLS false and action
        /// EvalLicense; every caller gets the same object, so changing it affects all of them.
        /// </summary>
        public static LicenseActionDetails Empty
        {
            get
            {
                if (empty == null)
                {
                    empty = new LicenseActionDetails();
                    empty.needToCheckLS = false;
                    empty.action = ELicenseActions.EvalLicense;
                }
                return empty;
            }
        }
    }

}
