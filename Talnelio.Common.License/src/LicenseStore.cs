/*
 * Holds one store's entry as plain strings: its location, ECMName, and its total and remaining
 * size quota. Nothing parses or checks the values.
 */
namespace Talnelio.Common.License
{
    public class LicenseStore
    {
        private string _storeLocation;
        private string _eCMName;
        private string _totalSizeQuota;
        private string _remainingSizeQuota;

        public string StoreLocation
        {
            get
            {
                return _storeLocation;
            }
            set
            {
                _storeLocation = value;
            }
        }

        public string ECMName
        {
            get
            {
                return _eCMName;
            }
            set
            {
                _eCMName = value;
            }
        }

        /// <summary>
        /// The quota is kept as text, unlike the numeric quotas that
        /// LicensingServiceInfoStoreLicense reads, and no conversion happens in this class.
        /// </summary>
        public string TotalSizeQuota
        {
            get
            {
                return _totalSizeQuota;
            }
            set
            {
                _totalSizeQuota = value;
            }
        }

        public string RemainingSizeQuota
        {
            get
            {
                return _remainingSizeQuota;
            }
            set
            {
                _remainingSizeQuota = value;
            }
        }
    }
}
