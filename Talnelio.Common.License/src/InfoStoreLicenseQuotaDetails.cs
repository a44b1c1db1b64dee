using System;
using System.Globalization;

namespace Talnelio.Common.License
{
    /// <summary>
    /// this class is responsible for management of internal data that is stored at license type and quota limits.
    /// </summary>    
    public class InfoStoreLicenseQuotaDetails
    {
        #region fields

        /// <summary>
        /// indicates whether the quota details are enabled
        /// </summary>    
        public bool IsEnabled = true;

        /// <summary>
        /// quota size of information stor for provider client
        /// </summary>
        private long totalSizeQuota;

        /// <summary>
        /// remaining quota size of information stor for provider client
        /// </summary>
        private long remainingSizeQuota;

        /// <summary>
        /// used to synchronize access to the quota fields
        /// </summary>
        private readonly object rootLock = new object();

        /// <summary>
        /// occures wehen license is modified
        /// </summary>
        public event EventHandler<LisenceServiceLicenseModifiedEventArgs> LisenceServiceLicenseModified;
        #endregion

        #region public

        /// <summary>
        /// quota size of information stor for provider client.
        /// </summary>
        public long TotalSizeQuota
        {
            get
            {
                lock (rootLock)
                {
                    return totalSizeQuota;
                }
            }
            set
            {
                if (value == totalSizeQuota) return;
                lock (rootLock)
                {
                    totalSizeQuota = value;
                    // The event is raised while rootLock is held, so handlers run inside the lock.
                    FireLicenseModified();
                }
            }
        }


        /// <summary>
        /// remaining quota size of information stor for provider client.
        /// </summary>
        public long RemainingSizeQuota
        {
            get
            {
                lock (rootLock)
                {
                    return remainingSizeQuota;
                }
            }
            set
            {
                if (value == remainingSizeQuota) return;
                lock (rootLock)
                {
                    remainingSizeQuota = value;
                    FireLicenseModified();
                }
            }
        }
        #endregion

        #region private

        /// <summary>
        /// raise events of LisenceServiceLicenseModified
        /// </summary>
        private void FireLicenseModified()
        {
            if (LisenceServiceLicenseModified != null)
                LisenceServiceLicenseModified(this, new LisenceServiceLicenseModifiedEventArgs());
        }

        #endregion

        #region static public methods

        /// <summary>
        /// translate the size of feature to a string.
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string GetSizeString(long size)
        {
            // Sizes are counted in KB, and Int64.MaxValue marks an unlimited quota, so it is shown
            // as text rather than as a number.
            switch (size)
            {
                case Int64.MaxValue:
                    return LicenseRes.Unlimited;
                default:
                    // Above 2147483648 KB the size is shown in TB, dividing by 1073741824 KB per
                    // TB; for example, 3221225472 KB gives "3 TB".
                    if (size > 2147483648L)
                        return string.Format(CultureInfo.CurrentUICulture, "{0:0.#} TB", size / 1073741824f);
                    // Above 2097152 KB the size is shown in GB; for example, 3145728 KB / 1048576
                    // gives "3 GB".
                    if (size > 1024 * 1024 * 2)
                        return string.Format(CultureInfo.CurrentUICulture, "{0:0.#} GB", size / 1048576f);
                    // This is long integer division, so the MB value has no fraction; for example,
                    // 5000 KB gives "4 MB".
                    if (size > 1024 * 2)
                        return string.Format(CultureInfo.CurrentUICulture, "{0:0.#} MB", size / 1024);
                    return string.Format(CultureInfo.CurrentUICulture, "{0} KB", size);
            }
        }

        #endregion

        #region internal methods

        /// <summary>
        /// supports the check if client can be added to the license
        /// </summary>
        /// <param name="size"></param>
        /// <param name="action"></param>
        internal bool CanAddClientToLicense(long size, ELicenseActions action)
        {
            // A shortfall throws instead of returning false, so the method only ever returns true.
            if (RemainingSizeQuota<size) throw new InvalidOperationException("Out of license quota");

            // The lock is reentrant, so the property setter can take rootLock again inside this
            // block.
            lock (rootLock)
            {
                // An unlimited quota is never reduced, so it keeps its Int64.MaxValue marker.
                if (RemainingSizeQuota != Int64.MaxValue)
                    RemainingSizeQuota -= size;
            }

            return true;
        }

        /// <summary>
        /// checks whether the remaining quota allows the new size
        /// </summary>
        internal bool CanModifyLicenseData(long newSize, ELicenseActions action)
        {
            lock (rootLock)
            {
                // Nothing is deducted here; the check only compares the new size against the
                // remaining quota.
                if (RemainingSizeQuota >= newSize) return true;
                throw new InvalidOperationException("Out of license quota");
            }
        }

        /// <summary>
        /// clears the remaining quota unless it is unlimited
        /// </summary>
        internal void RemoveAllData()
        {
            lock (rootLock)
            {
                // An unlimited quota stays unlimited; any limited quota drops to zero.
                if (RemainingSizeQuota != Int64.MaxValue)
                    RemainingSizeQuota = 0;
            }
        }

        #endregion 
    }
}
