/*
 * Constants for the LiveLink exporter: string keys for reading fields from LLValue records, plus
 * enums that name action kinds, link kinds, object subtype codes, scope, attribute type codes and
 * authentication mode. Most enums carry explicit numbers, so code and stored data match on those
 * integer values, not on member order.
 */
namespace Talnelio.Common.EcmLiveLinkExporter
{
    public static class Constants
    {
        /// <summary>
        /// Each constant is the literal field name looked up in an LLValue record, so its text must
        /// match the server's field name exactly.
        /// </summary>
        public static class LLValueFields
        {
            public const string NUMBER = "Number";
            public const string VERSION_MAJOR = "VerMajor";
            public const string VERSION_MINOR = "VerMinor";
            public const string ELINK = "eLink";
        }
    }

    public enum FolderInformation
    {
        /// <summary>
        /// Extract starts at 1, so PartialExtract is 2, and no member has the value 0 that an unset
        /// field of this type holds.
        /// </summary>
        Extract = 1,
        PartialExtract
    }

    public enum LiveLinkAction
    {
        /// <summary>
        /// There are no explicit values: XmlExport is 0, Browse is 1, and so on in declaration
        /// order, so inserting a member shifts every later number.
        /// </summary>
        XmlExport,
        Browse,
        BrowseTask,
        BrowseTaskList,
        BrowseTaskGroup,
        BrowseMilestone,
        ViewNews,
        ViewChannel,
        View,
        Properties,
        VersionProperties
    }

    public enum LiveLinkRoot
    {
        RootId = 2000
    }

    public enum LinksType
    {
        HTML,
        ASPX
    }

    public enum LiveLinkType
    {
        /// <summary>
        /// These are explicit integer subtype codes in no numeric order. Casting an int subtype
        /// gives the member with that exact code.
        /// </summary>
        Folder = 0,
        Alias = 1,
        Topic = 130,
        Reply = 134,
        CompoundDocument = 136,
        Link = 140,
        EnterpriseWorkspace = 141,
        PersonalWorkspace = 142,
        BusinessWorkspace = 848,
        RelatedBusinessWorkspace = 854,
        DiscussionVolume = 143,
        Document = 144,
        TextDocument = 145,
        ProjectWorkspace = 201,
        Project = 202,
        TaskList = 204,
        TaskGroup = 205,
        Task = 206,
        Channel = 207,
        News = 208,
        ChannelVolume = 209,
        TaskListVolume = 210,
        TaskMilestone = 212,
        Discussion = 215,
        XMLDTD = 335,
        EmailContainer = 557,
        Email = 749,
        Community = 3030202,
        CommunityVolume = 3030201,
        Library = 3030329,
        MailArchive = 3030331,
        Mail = 3030130,
        Blog = 356,
        BlogEntry = 357,
        BlogComment = 348,
        BlogCommentsWorkspace = 347,
        BlogCommentsVolume = 345,
        BlogComments = 346,
        IssuesVolume = 361,
        FAQ = 123475,
        FAQEntry = 123476,
        Forum = 123469,
        ForumTopic = 123470,
        EmailVolume = 750,
        EmailFolder = 751,
        MeetingRoom = 666,
        Generation = 2,
        WorkflowMap = 128,
        Category = 131,
        Form = 223,
        FormTemplate = 230,
        Poll = 218,
        Report = 299,
        Cluster = 400,
        AppearanceXMLFolder = 30275,
        XPression = 120374,
        XPression2 = 120375,
        QueryFile = 296,
        Binder = 31066,
        ContractFile = 31067,
        ContractDocument = 31068,
        ContractFolder = 31108,
        ContractManagementRepository = 31109
    }

    public enum LiveLinkScope
    {
        Base,
        Sub,
        None
    }

    public enum ATTR_TYPES
    {
        ATTR_TYPE_BOOL = 5,
        ATTR_TYPE_DATE = -7,
        ATTR_TYPE_DATEPOPUP = 13,
        ATTR_TYPE_INT = 2,
        ATTR_TYPE_INTPOPUP = 12,
        /// <summary>
        /// Negative codes are written as products, so this is -4, ATTR_TYPE_SET is -18 and
        /// ATTR_TYPE_STRFIELD is -1.
        /// </summary>
        ATTR_TYPE_REAL = 4 * -1,
        ATTR_TYPE_REALPOPUP = 20,
        ATTR_TYPE_SET = 18 * -1,
        ATTR_TYPE_STRFIELD = 1 * -1,
        ATTR_TYPE_STRMULTI = 11,
        ATTR_TYPE_STRPOPUP = 10,
        ATTR_TYPE_USER = 14,
        ATTR_TYPE_TABLE_KEY_LOOKUP = 10013
    };

    public enum ATTR_DATATYPE
    {
        ATTR_DATATYPE_BOOL = 3,
        ATTR_DATATYPE_DATE = 5,
        ATTR_DATATYPE_INT = 3,
        ATTR_DATATYPE_LONGTEXT = 2,
        ATTR_DATATYPE_TEXT = 1
    };

    public enum AuthenticationType
    {
        /// <summary>
        /// Windows is 0, the value an unset field of this type takes.
        /// </summary>
        Windows = 0,
        SQL = 1
    }
}
