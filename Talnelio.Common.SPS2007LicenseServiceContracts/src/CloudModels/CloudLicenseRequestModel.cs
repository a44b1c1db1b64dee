/*
 * Plain model for a license request. It carries the issuer, the requestor, credentials, an
 * operation count, an expiry, lock and evaluation flags, and a list of Detail entries. Property
 * names are lowercase with underscores, so a serializer that maps names directly uses them
 * unchanged.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.Common.SPS2007LicenseService.CloudModels
{
    public class CloudLicenseRequestModel
    {
        public string challenge_key { get; set; }
        public string issuer { get; set; }
        public string requestor { get; set; }
        public bool is_rule_engine_allowed { get; set; }
        public bool is_evaluation { get; set; }
        public int operation_count { get; set; }
        public DateTime expires_on { get; set; }
        public bool is_locked { get; set; }
        public string user_id { get; set; }
        public string password { get; set; }
        public List<Detail> details { get; set; }

        /// <summary>
        /// Each Detail gives total and remaining counts and sizes for one project, content type and
        /// store type; nothing here checks that the remaining values stay within the totals.
        /// </summary>
        public class Detail
        {
            public bool is_evaluation { get; set; }
            public string project { get; set; }
            public string ecm_type { get; set; }
            public string store_type { get; set; }
            public long total_count { get; set; }
            public long remaining_count { get; set; }
            public long total_size { get; set; }
            public long remaining_size { get; set; }
        }
    }
}
