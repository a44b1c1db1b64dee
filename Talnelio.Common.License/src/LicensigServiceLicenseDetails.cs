/*
 * Property bag for license details, with properties like those in the readable LicenseDetails
 * section that the XML envelope handler writes: client, dates, lock state, issuer, requester, UID
 * and a list of LicenseStore entries. It has no logic; each property reads or writes its backing
 * field directly.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.Common.License
{
    public class LicensigServiceLicenseDetails
    {
        private string _clientId;
        /// <summary>
        /// Both DateTime fields hold DateTime.MinValue until they are set.
        /// </summary>
        private DateTime _expirationDate;
        private DateTime _generationDate;
        /// <summary>
        /// The lock state is text, not a bool, while WriteLicense writes the key's IsLicenseLocked
        /// as a boolean, so any conversion happens outside this class.
        /// </summary>
        private string _licenseIsLocked;
        private string _licenseIssuer;
        private string _licenseRequester;
        private string _uid;
        /// <summary>
        /// Never initialized here, so LisenceStorage is null until a list is assigned; adding to it
        /// before then throws NullReferenceException.
        /// </summary>
        private List<LicenseStore> _licenceStorage;

        public string ClientId
        {
            get
            {
                return _clientId;
            }
            set
            {
                _clientId = value;
            }
        }

        public DateTime ExpirationDate
        {
            get
            {
                return _expirationDate;
            }
            set
            {
                _expirationDate = value;
            }
        }

        public DateTime GenerationDate
        {
            get
            {
                return _generationDate;
            }
            set
            {
                _generationDate = value;
            }
        }

        public string LicenseIsLocked
        {
            get
            {
                return _licenseIsLocked;
            }
            set
            {
                _licenseIsLocked = value;
            }
        }

        public string LicenseIssuer
        {
            get
            {
                return _licenseIssuer;
            }
            set
            {
                _licenseIssuer = value;
            }
        }

        public string LicenseRequester
        {
            get
            {
                return _licenseRequester;
            }
            set
            {
                _licenseRequester = value;
            }
        }

        public string UID
        {
            get
            {
                return _uid;
            }
            set
            {
                _uid = value;
            }
        }

        public List<LicenseStore> LisenceStorage
        {
            get
            {
                return _licenceStorage;
            }
            set
            {
                _licenceStorage = value;
            }
        }
    }
}
