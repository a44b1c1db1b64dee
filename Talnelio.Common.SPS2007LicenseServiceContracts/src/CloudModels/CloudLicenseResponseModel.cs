/*
 * Defines the data shapes for a cloud license reply and for a user record, with no logic beyond
 * storing values. CloudLicenseResponseModel is a WCF message contract: each member marked
 * MessageHeader with MustUnderstand set travels as its own SOAP header, and a receiver that cannot
 * process such a header must fault the message. Its nested Detail type travels only as entries of
 * the list in the details header. UserResponseModel is a separate plain class with no contract
 * attributes. Every property reads and writes its backing field directly, so no call order or
 * validation applies.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace Talnelio.Common.SPS2007LicenseService.CloudModels
{
    /// <summary>
    /// The MessageContract attribute makes the header attributes below decide the SOAP message
    /// layout; a member without one of these attributes is left out of that layout.
    /// </summary>
    [MessageContract()]
    public class CloudLicenseResponseModel
    {
        #region CLASS ATTRIBUTES

        /// <summary>
        /// The explicit zero and false initializers equal the language defaults, so an unset number
        /// or flag reads as 0 or false and a receiver cannot tell "never set" from a real zero or
        /// false.
        /// </summary>
        private int _licenseId = 0;
        private string _challenge_key;
        private string _issuer;
        private string _requestor;
        private bool _is_rule_engine_allowed = false;
        private long _operation_count = 0;
        /// <summary>
        /// The non-nullable DateTime fields hold DateTime.MinValue until assigned, unlike the two
        /// nullable dates further down, which start as null.
        /// </summary>
        private DateTime _expires_on;
        private bool _is_locked = false;
        private string _user_id;
        private string _email;
        private DateTime _created_on;
        private string _created_by;
        private DateTime _updated_on;
        private string _updated_by;
        private bool _is_use_migration = false;
        private int _no_of_instances = 0;
        private string _license_guid;

        /// <summary>
        /// warningAndErrors is a public field rather than a property, but it carries the same
        /// header attribute, so it is sent as a header just like the properties.
        /// </summary>
        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public WarningOrErrorStruct warningAndErrors;

        /// <summary>
        /// _details starts as null, not as an empty list, so code reading details must handle null.
        /// </summary>
        private List<Detail> _details;

        /// <summary>
        /// default(DateTime?) is null, so this date and the maintenance date can say "no value",
        /// which the non-nullable dates above cannot.
        /// </summary>
        private DateTime? _migration_verification_expires_on=default(DateTime?);
        private bool _is_local_license;
        private DateTime? _maintenance_period=default(DateTime?);
        private bool _is_maintenance_period_expired;
        private string _user_name;
        #endregion CLASS ATTRIBUTES


        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public DateTime? migration_verification_expires_on { get { return _migration_verification_expires_on; } set { _migration_verification_expires_on = value; } }

        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public bool is_local_license { get { return _is_local_license; } set { _is_local_license = value; } }

        #region MessageHeaders

        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public int license_id { get { return _licenseId; } set { _licenseId = value; } }

        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public string challenge_key { get { return _challenge_key; } set { _challenge_key = value; } }

        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public string issuer { get { return _issuer; } set { _issuer = value; } }

        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public string requestor { get { return _requestor; } set { _requestor = value; } }

        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public bool is_rule_engine_allowed { get { return _is_rule_engine_allowed; } set { _is_rule_engine_allowed = value; } }

        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public long operation_count { get { return _operation_count; } set { _operation_count = value; } }

        /// <summary>
        /// expires_on is a value type, so a reply that never sets it still sends DateTime.MinValue
        /// in this header.
        /// </summary>
        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public DateTime expires_on { get { return _expires_on; } set { _expires_on = value; } }


        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public bool is_locked { get { return _is_locked; } set { _is_locked = value; } }

        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public string user_id { get { return _user_id; } set { _user_id = value; } }

        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public string email { get { return _email; } set { _email = value; } }

        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public DateTime created_on { get { return _created_on; } set { _created_on = value; } }

        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public string created_by { get { return _created_by; } set { _created_by = value; } }

        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public DateTime updated_on { get { return _updated_on; } set { _updated_on = value; } }

        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public string updated_by { get { return _updated_by; } set { _updated_by = value; } }

        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public bool is_use_migration { get { return _is_use_migration; } set { _is_use_migration = value; } }

        /// <summary>
        /// no_of_instances has no range check; zero or negative values pass through unchanged.
        /// </summary>
        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public int no_of_instances { get { return _no_of_instances; } set { _no_of_instances = value; } }

        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public string license_guid { get { return _license_guid; } set { _license_guid = value; } }

        /// <summary>
        /// The whole list is one header, so every Detail travels inside it rather than as a header
        /// of its own.
        /// </summary>
        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public List<Detail> details { get { return _details; } set { _details = value; } }

        /// <summary>
        /// A null maintenance_period means the reply carries no maintenance date; nothing here ties
        /// this value to is_maintenance_period_expired, so the two can disagree.
        /// </summary>
        [System.ServiceModel.MessageHeader(MustUnderstand = true)]
        public DateTime? maintenance_period
        {
            get { return _maintenance_period; }
            set { _maintenance_period = value; }
        }

        /// <summary>
        /// Unlike the members above, this property and user_name have no MessageHeader attribute,
        /// so under the message contract they are not written into the message; a value set here
        /// stays on the local object.
        /// </summary>
        public bool is_maintenance_period_expired
        {
            get
            {
                return _is_maintenance_period_expired;
            }
            set
            {
                _is_maintenance_period_expired = value;
            }
        }

        public string user_name
        {
            get
            {
                return _user_name;
            }
            set
            {
                _user_name = value;
            }
        }

        #endregion MessageHeaders

        /// <summary>
        /// Detail is nested in the response type and has no MessageContract attribute of its own;
        /// it reaches the wire only as an element of the details list.
        /// </summary>
        public class Detail
        {
            #region CLASS ATTRIBUTES
            private int _license_detail_id;
            private bool _is_evaluation = false;
            private string _project;
            private string _ecm_type;
            private string _store_type;
            /// <summary>
            /// The count and size pairs are independent longs starting at zero; nothing keeps
            /// remaining_count at or below total_count or remaining_size at or below total_size.
            /// With total_count 100 and remaining_count 40, the used amount is 100 - 40 = 60, but
            /// if remaining is greater than total, that difference is negative.
            /// </summary>
            private long _total_count = 0;
            private long _remaining_count = 0;
            private long _total_size = 0;
            private long _remaining_size = 0;
            /// <summary>
            /// This _licenseId belongs to Detail and is separate from the outer class's field of
            /// the same name; setting one never changes the other.
            /// </summary>
            private int _licenseId = 0;
            private DateTime _created_on;
            private string _created_by;
            private DateTime _updated_on;
            private string _updated_by;
            #endregion CLASS ATTRIBUTES

            #region MessageHeaders
            [System.ServiceModel.MessageHeader(MustUnderstand = true)]
            public int license_detail_id { get { return _license_detail_id; } set { _license_detail_id = value; } }

            [System.ServiceModel.MessageHeader(MustUnderstand = true)]
            public bool is_evaluation { get { return _is_evaluation; } set { _is_evaluation = value; } }

            [System.ServiceModel.MessageHeader(MustUnderstand = true)]
            public string project { get { return _project; } set { _project = value; } }

            [System.ServiceModel.MessageHeader(MustUnderstand = true)]
            public string ecm_type { get { return _ecm_type; } set { _ecm_type = value; } }

            [System.ServiceModel.MessageHeader(MustUnderstand = true)]
            public string store_type { get { return _store_type; } set { _store_type = value; } }

            [System.ServiceModel.MessageHeader(MustUnderstand = true)]
            public long total_count { get { return _total_count; } set { _total_count = value; } }

            [System.ServiceModel.MessageHeader(MustUnderstand = true)]
            public long remaining_count { get { return _remaining_count; } set { _remaining_count = value; } }

            [System.ServiceModel.MessageHeader(MustUnderstand = true)]
            public long total_size { get { return _total_size; } set { _total_size = value; } }

            [System.ServiceModel.MessageHeader(MustUnderstand = true)]
            public long remaining_size { get { return _remaining_size; } set { _remaining_size = value; } }

            [System.ServiceModel.MessageHeader(MustUnderstand = true)]
            public int license_id { get { return _licenseId; } set { _licenseId = value; } }

            [System.ServiceModel.MessageHeader(MustUnderstand = true)]
            public DateTime created_on { get { return _created_on; } set { _created_on = value; } }

            [System.ServiceModel.MessageHeader(MustUnderstand = true)]
            public string created_by { get { return _created_by; } set { _created_by = value; } }

            [System.ServiceModel.MessageHeader(MustUnderstand = true)]
            public DateTime updated_on { get { return _updated_on; } set { _updated_on = value; } }

            [System.ServiceModel.MessageHeader(MustUnderstand = true)]
            public string updated_by { get { return _updated_by; } set { _updated_by = value; } }
            #endregion MessageHeaders
        }
    }



    /// <summary>
    /// UserResponseModel is independent of the license types above and carries no serialization
    /// attributes, so its snake_case property names are the only names it exposes.
    /// </summary>
    public class UserResponseModel
    {
        private string _id;
        private string _username;
        private string _normalized_username;
        private string _email;
        private string _normalized_email;
        /// <summary>
        /// phone_number is typed object, so it accepts any value, including null, and callers must
        /// check its runtime type before using it.
        /// </summary>
        private object _phone_number;
        private string _display_name;

        public string id { get { return _id; } set { _id = value; } }
        public string username { get { return _username; } set { _username = value; } }
        public string normalized_username { get { return _normalized_username; } set { _normalized_username = value; } }
        public string email { get { return _email; } set { _email = value; } }
        public string normalized_email { get { return _normalized_email; } set { _normalized_email = value; } }
        public object phone_number { get { return _phone_number; } set { _phone_number = value; } }
        public string display_name { get { return _display_name; } set { _display_name = value; } }
    }
}
