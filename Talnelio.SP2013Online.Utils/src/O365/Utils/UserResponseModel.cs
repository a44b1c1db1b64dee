/*
 * Property-only containers for a user listing: UserResponse holds an array of User records, one
 * Metadata block and listing-wide flags. No class has logic, so each value is whatever was
 * assigned, or else its type default.
 */
using System;

namespace Talnelio.O365.Utils
{
    /// <summary>
    /// The outer class only scopes the nested types and holds no state.
    /// </summary>
    public class UserResponseModel
    {
        public class UserResponse
        {
            public User[] Users { get; set; }
            /// <summary>
            /// IsLastPage exists both here in Metadata and directly on UserResponse; nothing in
            /// these classes ties the two together, so each is set and read on its own.
            /// </summary>
            public Metadata MetaData { get; set; }
            public bool IsDirSyncEnabled { get; set; }
            public bool ShowUserStatus { get; set; }
            public bool IsLastPage { get; set; }
            /// <summary>
            /// Typed object, so it can hold any value, including null; callers must cast it before
            /// use.
            /// </summary>
            public object NextLink { get; set; }
        }

        public class Metadata
        {
            public int DataCount { get; set; }
            public bool IsFirstPage { get; set; }
            public string ListContext { get; set; }
            public bool IsLastPage { get; set; }
            public bool AllowSorting { get; set; }
            public bool ScrollPaging { get; set; }
        }

        public class User
        {
            public string DisplayName { get; set; }
            public string SyncType { get; set; }
            public bool DirSyncEnabled { get; set; }
            public string UserPrincipalName { get; set; }
            public string PUID { get; set; }
            public string ObjectId { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public object DeletedTime { get; set; }
            public string Initials { get; set; }
            public string InitialsColor { get; set; }
            public string UserStatus { get; set; }
            public bool HasExchange { get; set; }
            public bool HasTeams { get; set; }
            public string JobTitle { get; set; }
            public string Department { get; set; }
            public bool IsGuestUser { get; set; }
            /// <summary>
            /// This and LastDirSyncTime are nullable, so they stay null when unset instead of
            /// defaulting to DateTime.MinValue.
            /// </summary>
            public DateTime? CreationDateTime { get; set; }
            public bool HasOfficeUICapability { get; set; }
            public object PreferredDataLocation { get; set; }
            public string City { get; set; }
            public string CountryOrRegion { get; set; }
            public string Office { get; set; }
            public object StateOrProvince { get; set; }
            public string UsageLocation { get; set; }
            public DateTime? LastDirSyncTime { get; set; }
            /// <summary>
            /// SigninStatus and SigninStatusBoolean are separate properties with no link between
            /// them in this class.
            /// </summary>
            public string SigninStatus { get; set; }
            public bool SigninStatusBoolean { get; set; }
            public string Licenses { get; set; }
            public bool HasLicense { get; set; }
            public bool IsUserResourceMailbox { get; set; }
            public int MicrosoftCommunicationsOnlineProvisioningStatus { get; set; }
        }
    }
}
