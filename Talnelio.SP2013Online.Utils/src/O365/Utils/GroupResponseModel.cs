/*
 * Property-only containers for a group listing: GroupResponse holds an array of Group records plus
 * listing-wide values, and each Group holds one Groupmanagementstatus. None of the classes has
 * logic, constructors or validation, so every property keeps its type default (null, false or 0)
 * until something assigns it.
 */
using System;

namespace Talnelio.O365.Utils
{
    /// <summary>
    /// The outer class has no members of its own; it only scopes the nested types, so callers name
    /// them as GroupResponseModel.GroupResponse and so on.
    /// </summary>
    public class GroupResponseModel
    {
        public class GroupResponse
        {
            /// <summary>
            /// Null until assigned, so code walking the groups must handle a missing array as well
            /// as an empty one.
            /// </summary>
            public Group[] Groups { get; set; }
            public string PageToken { get; set; }
            public bool IsDirSyncEnabled { get; set; }
            public string ExchangeUrl { get; set; }
            /// <summary>
            /// Count is assigned on its own and is not derived from Groups.Length, so the two
            /// values can differ.
            /// </summary>
            public int Count { get; set; }
        }

        public class Group
        {
            public Groupmanagementstatus GroupManagementStatus { get; set; }
            /// <summary>
            /// Members typed object accept any value and have no compile-time shape, so readers
            /// must check the runtime type before using them.
            /// </summary>
            public object ActionResultModel { get; set; }
            public string GroupId { get; set; }
            public string GroupName { get; set; }
            public string GroupDisplayName { get; set; }
            public string GroupAlias { get; set; }
            public string GroupSmtp { get; set; }
            public string GroupDescription { get; set; }
            public string[] ProxyAddresses { get; set; }
            public string[] RawProxyAddresses { get; set; }
            public bool DirSyncEnabled { get; set; }
            public int GroupType { get; set; }
            public string GroupTypeDisplayName { get; set; }
            public object Members { get; set; }
            public bool IsDynamicGroup { get; set; }
            public object Owners { get; set; }
            public string Privacy { get; set; }
            public object AutoSubscribeNewMembers { get; set; }
            public object AllowOutsideSenders { get; set; }
            public string Domain { get; set; }
            public object EditExchangeSettingsUrl { get; set; }
            public bool IsWellKnownObject { get; set; }
            public object CanBeManagedByAdmin { get; set; }
            public bool IsTeamEnabled { get; set; }
            /// <summary>
            /// Nullable, so an unset date stays null instead of becoming DateTime.MinValue.
            /// </summary>
            public DateTime? CreatedDateTime { get; set; }
            public DateTime? DeletedDateTime { get; set; }
            public object Classification { get; set; }
        }

        public class Groupmanagementstatus
        {
            public bool IsReadOnly { get; set; }
            public bool CanBeManaged { get; set; }
            public string LocalizedMessage { get; set; }
            public int Code { get; set; }
            public bool CanManageMembers { get; set; }
            public object ManageMembersLocalizedMessage { get; set; }
            public bool CanManageOwners { get; set; }
            public object ManageOwnersLocalizedMessage { get; set; }
            public bool CanManageO365GroupExoProps { get; set; }
            public object ManageO365GroupExoPropsLocalizedMessage { get; set; }
            public bool CanManageGroupEmails { get; set; }
            public object ManageGroupEmailsLocalizedMessage { get; set; }
            public bool CanDeleteGroup { get; set; }
            public object DeleteGroupLocalizedMessage { get; set; }
            public bool CanManageDetails { get; set; }
            public object ManageDetailsLocalizedMessage { get; set; }
        }
    }
}
