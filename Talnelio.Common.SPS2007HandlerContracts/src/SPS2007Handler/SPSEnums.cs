using System.Runtime.Serialization;
using Talnelio.Common;

namespace Talnelio.Common.SPS2007Handler
{
	#region Enums

	public enum TSFeatureScope
	{
		Site,
		Web
    }

	public enum WSPFeatureType
	{
		SiteDefinition = 0,
		ListInstance = 1,
	}

    public enum PrefixType
    {
		[EnumMember]
        ExplicitInclusion,
		[EnumMember]
        WildcardInclusion
    }

    public enum WSPElementType
    {
        SiteDefinition = 0,
        ListTemplate = 1,
        ListInstance = 2,
		ContentType = 3,
		Field = 4
    }

    public enum RSSPPrincipalType
    {
        None = 0,
        User = 1,
        DistributionList = 2,
        SecurityGroup = 4,
        SharePointGroup = 8,
        /// <summary>
        /// All combines every flag: 1|2|4|8 = 15; the powers of two let values be OR'ed and tested
        /// bitwise.
        /// </summary>
        All = User | DistributionList | SecurityGroup | SharePointGroup
    }

	public enum TrustStatus
	{
		Verified,
		NotVerified
	}

	/// <summary>
	/// Defines the file system object type.
	/// </summary>
	public enum TSPFileSystemObjectType
	{
		/// <summary>
		/// Invalid is -1 so that the default value 0 maps to File, not to a sentinel.
		/// </summary>
		[EnumMember]
		Invalid = -1,
		[EnumMember]
		File = 0,
		[EnumMember]
		Folder,
		[EnumMember]
		Web 
	}

	#endregion

	#region Moderation Status
	/// <summary>
	/// Approved: The publishing page has been approved and made visible to users.
	/// Denied: The publishing page has been denied.
	/// Pending: A page undergoing content approval will display this status until approved, unless an embargo date has been set.
	/// Draft: The publishing page is in draft mode.
	/// Scheduled: A scheduled publishing page is one where the embargo date has been set for some date in the future.
	/// </summary>
	public enum TSPModerationStatusType
	{
		[EnumMember]
		Unknown = -1,
		/// <summary>
		/// Denied through Scheduled count up from 0, so inserting a member shifts their numbers.
		/// </summary>
		[EnumMember]
		Approved = 0,
		[EnumMember]
		Denied,
		[EnumMember]
		Pending,
		[EnumMember]
		Draft,
		[EnumMember]
		Scheduled,
	}
	#endregion
}  
