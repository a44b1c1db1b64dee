/*
 * Enumerations for farm size, source or target side, proxy handling, SharePoint list base types,
 * list template type numbers, extra negative template codes, principal types and status levels.
 * The explicit values match SharePoint's numeric codes, and several template names share one
 * value.
 */
namespace Talnelio.Common.MSOHandler
{
    public enum FarmType
    {
        SingleComputer,
        SmallFarm,
        MediumLargeFarm
    }

    public enum Location
    {
        Source,
        Target,
    }

    public enum ProxyHandlingMode
    {
        Global,
        Specific,
        Ignore
    }

    /// <summary>
    /// SharePoint Base Type. It is equal to number in sp:BaseType attribute
    /// </summary>
    public enum SPBaseType
    {
        /// <summary>
        /// Values are explicit and declared out of numeric order; UnspecifiedBaseType is -1.
        /// </summary>
        DiscussionBoard = 3,
        DocumentLibrary = 1,
        GenericList = 0,
        Issue = 5,
        Survey = 4,
        UnspecifiedBaseType = -1,
        Unused = 2
    }

    /// <summary>
    /// Some names share a number: Meetings, MeetingSeriesList, MeetingStart, AreaDocumentLibrary
    /// and MeetingEvents are all 200, and HomePageLibrary, MeetingWorkspacePages and MeetingEnd are
    /// all 212. ToString on such a value may return any of its names, so compare values rather than
    /// names.
    /// </summary>
    public enum SPListTemplateType
    {
        InvalidType = -1,
        NoListTemplate = 0,
        GenericList = 100,
        DocumentLibrary = 101,
        Survey = 102,
        Links = 103,
        Announcements = 104,
        Contacts = 105,
        Events = 106,
        Tasks = 107,
        DiscussionBoard = 108,
        PictureLibrary = 109,
        DataSources = 110,
        WebTemplateCatalog = 111,
        UserInformation = 112,
        WebPartCatalog = 113,
        ListTemplateCatalog = 114,
        XMLForm = 115,
        MasterPageCatalog = 116,
        NoCodeWorkflows = 117,
        WorkflowProcess = 118,
        WebPageLibrary = 119,
        CustomGrid = 120,
        SolutionCatalog = 121,
        NoCodePublic = 122,
        ThemeCatalog = 123,
        DataConnectionLibrary = 130,
        WorkflowHistory = 140,
        GanttTasks = 150,
        Meetings = 200,
        MeetingSeriesList = 200,
        MeetingStart = 200,
        Agenda = 201,
        MeetingAgenda = 201,
        MeetingUser = 202,
        MeetingAttendees = 202,
        Decision = 204,
        MeetingDecisions = 204,
        MeetingObjective = 207,
        MeetingObjectives = 207,
        MeetingTextbox = 210,
        TextBox = 210,
        ThingsToBring = 211,
        MeetingThingsToBring = 211,
        HomePageLibrary = 212,
        MeetingWorkspacePages = 212,
        MeetingEnd = 212,
        AreaDocumentLibrary = 200,
        MeetingEvents = 200,
        MeetingMax = 299,
        PortalSitesList = 300,
        Posts = 301,
        Comments = 302,
        Categories = 303,
        Facility = 402,
        Whereabouts = 403,
        CallTrack = 404,
        Circulation = 405,
        Timecard = 420,
        Holidays = 421,
        IssueTracking = 1100,
        AdminTasks = 1200,
        HealthRules = 1220,
        HealthReports = 1221,
        LanguageAndTranslators = 1301,
        PersonalDocumentLibrary = 2002,
        PrivateDocumentLibrary = 2003,
        ExternalList = 600,
        IMEDic = 499,
    }

    public enum SPDeployerListTemplateType
    {
        /// <summary>
        /// -2 and -3 stay clear of InvalidType (-1) and of every other SPListTemplateType value.
        /// </summary>
        AreaListings = -2,
        SPS2003ListTemplate = -3,
    }

    /// <summary>
    /// SharePoint Principal Type. It is equal to number in sp:Type attribute
    /// </summary>
    public enum SPPrincipalType
    {
        /// <summary>
        /// Values are powers of two, but the enum has no Flags attribute and None is 1, so
        /// default(SPPrincipalType) is 0, which has no name.
        /// </summary>
        None = 1,
        User = 2,
        DistributionList = 4,
        SecurityGroup = 8,
        SharePointGroup = 16,
        All = 32,
    }

    public enum StatusCodeEnum
    {
        /// <summary>
        /// Numbered 0 to 3 in declaration order.
        /// </summary>
        Info,
        Succeeded,
        Warning,
        Failed
    } 

}
