// Stand-in for the eRoom server API (eRoom.eRoomAPI COM interop assembly): plain interfaces and classes,
// only the members the eRoom exporter calls. The classes that serve content are in ERoomStore.cs.
namespace eRoom.eRoomAPI
{
    public enum ERUAccessMode { eERUAM_ADD, eERUAM_READ }
    public enum ERUAccessScope { AS_CUSTOM, AS_PRIVATE, AS_PUBLIC }
    public enum ERUBuiltInGroup { erubigAdministrators, erubigAll, erubigDirConnections, erubigGroupCreators, erubigGuests, erubigLicensed, erubigLocalMembers, erubigMemberListModifiers, erubigMemberListReaders, erubigNativeMember, erubigPasswordModifiers, erubigRoomCreators, erubigRoot, erubigSecurIDUser }
    public enum ERUBuiltInUserID { ERU_SITEADMIN }
    public interface ERUCollection : IERUCollection { }
    public enum ERUColumnType { ERU_COLTYPE_ATTACHMENTS, ERU_COLTYPE_KEYWORD, ERU_COLTYPE_PEOPLE, ERU_COLTYPE_PEOPLE_MUST_RESOLVE, ERU_COLTYPE_RICHTEXT, ERU_COLTYPE_TOPICS, ERU_COLTYPE_TRAFFIC_LIGHT, ERU_COLTYPE_URL, ERU_COMMENTARY, ERU_CT_ATTACHMENT, ERU_DATE, ERU_DISPOSITION, ERU_ERML, ERU_HYPERLINK, ERU_KEYWORD, ERU_LINKED, ERU_MEMBER, ERU_NUMBER, ERU_RTOTAL, ERU_SCRATCHPAD, ERU_TEXT, ERU_TRAFFIC, erctAttachments, erctComments, erctDate, erctDateAndTime, erctHyperlink, erctRichEditor, eructGroup, eructKeyword, eructPerson, eructTrafficLight }
    public enum ERUCustomFieldDataType { ERUCUSTOMFIELD_BOOLEAN, ERUCUSTOMFIELD_CHOICE, ERUCUSTOMFIELD_CURRENCY, ERUCUSTOMFIELD_DATE, ERUCUSTOMFIELD_NUMBER, ERUCUSTOMFIELD_TEXT, ERU_CF_MEMBER }
    public enum ERUExportFlag { exfDefault }
    /// <summary>
    /// The item types. The eRUItem* names are the types; the ERU* and ERU_* names the exporter also
    /// compares with are the same types under the names of the room's pages and children (each family
    /// distinct within itself). eERU* and eit* are the types of other objects (members, posts).
    /// </summary>
    public enum ERUItemType
    {
        eRUItemUnknown, eRUItemFolderPage, eRUItemDiscussionBoardPage, eRUItemPoll, eRUItemNote, eRUItemVersions,
        eRUItemTopic, eRUItemFile, eRUItemLink, eRUItemComment, eRUItemPollEntry, eRUItemIssueEntry, eRUItemInbox,
        eRUItemMail, eRUItemList, eRUItemDBEntry, eRUItemDB, eRUItemIssue, eRUItemCalendarPage, eRUItemIssueVersions,
        eRUItemEnterpriseDB, eRUItemSharedValueList, eRUItemSharedValue, eRUItemProcessDB, eRUItemSQLDB,
        eRUItemRecycleBin, eRUItemTemplatesFolder, eRUItemProject, eRUItemTask, eRUItemAgendaSummary, eRUItemShortcut,
        ERUMeeting, ERUMultipageNote, ERUSideNote, ERUSurvey, ERUComposedDocument, ERU_CALENDAREVENT,
        eERUAnnouncement, eERUBroker, eERUCalendar, eERUDiscussion, eERUMember, eERUMessage, eERUPoll,
        eERUProjectPlan, eERURecord, eERUVoting, eitPost, eitRoomUnknown, eitTopic,

        ERUFolder = eRUItemFolderPage, ERUFile = eRUItemFile, ERUNote = eRUItemNote, ERUPoll = eRUItemPoll,
        ERUTopic = eRUItemTopic, ERUDatabase = eRUItemDB, ERUDatabaseEntry = eRUItemDBEntry,
        ERUDiscussion = eRUItemDiscussionBoardPage, ERUMailingList = eRUItemInbox, ERUProjectPlan = eRUItemProject,
        ERUCalendarEvent = eRUItemCalendarPage,

        ERU_HOMEPAGE = eRUItemFolderPage, ERU_ATTACHMENTS = eRUItemFile, ERU_LINK = eRUItemLink,
        ERU_NOTEPAGE = eRUItemNote, ERU_TOPICPAGE = eRUItemTopic, ERU_DBROW = eRUItemDBEntry,
        ERU_PROJECTTASK = eRUItemTask, ERU_MAILPAGE = eRUItemMail, ERU_REPLY = eRUItemComment,
        ERU_DBPAGE = eRUItemDB, ERU_DISCUSSIONPAGE = eRUItemDiscussionBoardPage, ERU_INBOXPAGE = eRUItemInbox,
        ERU_PROJECTSCHEDULE = eRUItemProject, ERU_CALENDARPAGE = eRUItemCalendarPage
    }
    public enum ERUMemberRole { eERURole_COORD, eERURole_NONE, eERURole_READER, eERURole_UNK, erumMemberRole_Coordinator, erumMemberRole_Observer, erumMemberRole_Participant }
    public enum ERUMemberType { eERUMember_GROUP, eERUMember_ROLE, eERUMember_USER }
    public enum ERUParameterType { ERU_BUILTIN }
    public enum ERUPrivs { }
    public enum ERUProjectFilter { ERU_PJFT_SHOWALL }
    public enum ERURecurrencePattern { erurecBiWeekly, erurecEveryMonth, erurecEveryWeek, erurecFirstWeek, erurecFourthWeek, erurecMonthly, erurecNoPattern, erurecSecondWeek, erurecThirdWeek, erurecYearly, erurpNone }
    public enum ERUTaskStatus { eatsAhead, eatsComplete, eatsInProgress, eatsNoStatus, eatsNotStarted, eatsOnTime, eatsOverdue, eatsTardy }
    public enum ERUTrafficLightColor { ERU_TFCOLOR_GREEN, ERU_TFCOLOR_RED, ERU_TFCOLOR_YELLOW, erutlcGreen, erutlcRed, erutlcYellow }
    public enum ERUTrafficLightStyle { ERU_TFSTYLE_CROSS_DASH_CHECK, ERU_TFSTYLE_CUSTOM_TEXT, ERU_TFSTYLE_UP_UPDOWN_DOWN, ERU_TLS_CROSSDASHCHECK, ERU_TLS_REDYELLOWGREEN, ERU_TLS_UPDOWN, erutlsCustomText, erutlsUpDown, erutlsX }
    public interface IERUAccessControl
    {
        ERUCollection GetAccessList(int flags, ERUAccessMode mode);
        ERUAccessScope GetAccessScope(ERUAccessMode mode);
        bool IsReadOnly { get; }
    }
    public interface IERUApplication
    {
        IERUMember LoggedInMember { get; }
    }
    public interface IERUBallot
    {
        ERUCollection Votes { get; }
    }
    public interface IERUCalendar
    {
        ERUCollection GetEvents(int flags);
    }
    public interface IERUCalendarEvent
    {
        System.DateTime Date { get; }
        int Duration { get; }
        bool HasTime { get; }
        bool IsRecurring { get; }
        string OtherParticipants { get; }
        IERUMemberSet Participants { get; }
    }
    public interface IERUCalendarEventPage
    {
        IERURichText Description { get; }
    }
    public interface IERUCalendarPage
    {
        IERURichText Description { get; }
        bool WeekStartsOnSunday { get; }
    }
    public interface IERUCalendarRecurringEvent
    {
        int Days { get; }
        System.DateTime StartTime { get; }
        System.DateTime RecurrenceEndDate { get; }
        ERURecurrencePattern RecurrencePattern { get; }
    }
    public interface IERUClosable
    {
        void CloseObject();
    }
    public interface IERUCustomFieldSet
    {
        ERUCollection CustomFields { get; }
    }
    public interface IERUCommunity
    {
        string Name { get; }
    }
    public interface IERUCollection : System.Collections.IEnumerable
    {
        int Count { get; }
    }
    public interface IERUComment
    {
        IERURichText Body { get; }
        System.DateTime CreateDate { get; }
        IERUMember Creator { get; }
        int Level { get; }
        string Name { get; }
    }
    public interface IERUContainer
    {
        ERUCollection Items { get; }
    }
    public interface IERUCustomField
    {
        object Content { get; }
        IERUCustomFieldDef CustomFieldDef { get; }
        string DisplayContent { get; }
    }
    public interface IERUCustomFieldDef
    {
        bool AllowMultipleChoices { get; }
        object Choices { get; }
        ERUCustomFieldDataType DataType { get; }
        string ID { get; }
        string Name { get; }
    }
    public interface IERUCustomFieldDefManager
    {
        ERUCollection CustomFieldDefs { get; }
    }
    public interface IERUCustomRole
    {
        ERUCollection GetMembers(int flags);
        string Name { get; }
        ERUMemberRole Role { get; }
    }
    public interface IERUDBCell
    {
        IERUDBColumn Column { get; }
        object Content { get; }
        string Content2 { get; }
        string Name { get; }
    }
    public interface IERUDBColumn
    {
        IERUItem AssociatedProcessStepItem { get; }
        ERUCollection Choices { get; }
        ERUColumnType DataType { get; }
        int ID { get; }
        bool IsTitleColumn { get; }
        bool KeywordAllowMultiple { get; }
        bool MembersAllowMultiple { get; }
        string Name { get; }
        bool ShowInSummary { get; }
        string TrafficGreenText { get; }
        ERUTrafficLightStyle TrafficLightStyle { get; }
        string TrafficRedText { get; }
        string TrafficYellowText { get; }
    }
    public interface IERUDBPage
    {
        IERURichText Description { get; }
        IERURichText Instruction { get; }
    }
    public interface IERUDBQuery
    {
        void ClearCriteria();
        object ColumnIDs { get; set; }
        void Execute();
        int GetRowID(int index);
        int ResultCount { get; }
    }
    public interface IERUDBRow
    {
        ERUCollection Cells { get; }
        int RowID { get; }
    }
    public interface IERUDatabase
    {
        ERUCollection Columns { get; }
        IERUDBQuery CreateQuery();
        void Export(string path, ERUExportFlag flags);
        int GetGroupColumn(object view);
        object GetRow(int rowId);
    }
    public interface IERUDiscussionPage
    {
        IERURichText Description { get; }
    }
    public interface IERUFacility
    {
        ERUCollection Rooms { get; }
        string DisplayName { get; }
        string ID { get; }
        string URLName { get; }
        IERUCustomFieldDefManager CustomFieldDefManager { get; }
        IERUCommunity Community { get; }
        ERUCollection GetMembers(int flags);
    }
    public interface IERUFile
    {
        void Get(string path);
        string ServerFilePath { get; }
        bool TrackVersions { get; }
        IERUItem VersionPage { get; }
        string Extension { get; }
        string BaseName { get; }
    }
    public interface IERUFolderPage
    {
        IERURichText Description { get; }
    }
    public interface IERUGroup
    {
        ERUBuiltInGroup BuiltInGroupType { get; }
        string DirectoryMemberID { get; }
        string DirectoryMemberUniqueID { get; }
        ERUCollection GetMembers(int flags);
        bool IsBuiltIn { get; }
        bool IsExternal { get; }
        bool IsInExternalDirectory { get; }
        string Name { get; }
    }
    public interface IERUInboxPage
    {
        IERURichText Description { get; }
    }
    public interface IERUItem
    {
        IERUCalendarRecurringEvent CalendarRecurringEvent { get; }
        IERUComment Comment { get; }
        IERUContainer Container { get; }
        System.DateTime CreateDate { get; }
        IERUMember Creator { get; }
        IERUFile File { get; }
        string ID { get; }
        bool IsContainer { get; }
        IERULink Link { get; }
        IERUMember Modifier { get; }
        System.DateTime ModifyDate { get; }
        string Name { get; }
        IERUItem Parent { get; }
        IERUPoll Poll { get; }
        IERUItem PrincipalItem { get; }
        IERURoom Room { get; }
        ERUItemType Type { get; }
        IERUVersion Version { get; }
        IERUItem VersionPage { get; }
        string URL { get; }
        string RelativeURL { get; }
        IERUCustomFieldSet CustomFieldSet { get; }
        IERUCalendarPage CalendarPage { get; }
    }
    public interface IERULink
    {
        string TargetURL { get; }
    }
    public interface IERUMailPage
    {
        IERURichText Description { get; }
        string Sender { get; }
    }
    public interface IERUMember
    {
        IERUGroup Group { get; }
        string ID { get; }
        ERUMemberType Type { get; }
        IERUUser User { get; }
    }
    public interface IERUMemberSet
    {
        ERUCollection Members { get; }
    }
    public interface IERUNotePage
    {
        IERURichText Description { get; }
    }
    public interface IERUPoll
    {
        bool IsClosed { get; }
        ERUCollection PollEntries { get; }
        ERUCollection Ballots { get; }
    }
    public interface IERUPollEntries { }
    public interface IERUPollEntry
    {
        bool AllowMultipleVotes { get; }
        bool AllowWriteIn { get; }
        ERUCollection Ballots { get; }
        object Choices { get; }
        IERURichText Question { get; }
    }
    public interface IERUPollPage { }
    public interface IERUProjectSchedule
    {
        ERUCollection Categories { get; }
        ERUCollection GetProjectTasks(ERUProjectFilter filter, object options);
    }
    public interface IERUProjectSchedulePage
    {
        IERURichText Description { get; }
    }
    public interface IERUProjectTask : IERUItem
    {
        string Category { get; }
        int Duration { get; }
        System.DateTime EffectiveEndDate { get; }
        System.DateTime EffectiveStartDate { get; }
        IERURichText History { get; }
        bool IsExcludedFromTotals { get; }
        bool IsMilestone { get; }
        System.DateTime LatestReportDate { get; }
        string Notes { get; }
        object Predecessors { get; }
        int Progress { get; }
        IERUMemberSet Resources { get; }
        System.DateTime StartDate { get; }
        int TaskID { get; }
        ERUTaskStatus TaskStatus { get; }
        int TaskStatusDays { get; }
        int TaskStatusPercent { get; }
    }
    public interface IERUProjectTaskPage
    {
        IERURichText Description { get; }
    }
    public interface IERURichText
    {
        string Html { get; }
        string Text { get; }
    }
    public interface IERURoom
    {
        System.DateTime CreateDate { get; }
        System.DateTime ModifyDate { get; }
        IERUMember Creator { get; }
        string Description { get; }
        string DisplayName { get; }
        string ID { get; }
        string URL { get; }
        string URLName { get; }
        IERUFacility Facility { get; }
        ERUMemberRole GetEffectiveRole(IERUMember member);
        ERUCollection GetMembers(int flags);
        IERUItem HomePage { get; }
        bool IsTemplate { get; }
    }
    public interface IERUSvrManager
    {
        object VersionNumber { get; }
        object BuildNumber { get; }
        object SoftwareVersionNumber { get; }
        string ServerName { get; }
        ERUCollection Facilities { get; }
    }
    public interface IERUTopic
    {
        ERUCollection TopicItems { get; }
    }
    public interface IERUTopicPage
    {
        IERURichText Description { get; }
    }
    public interface IERUUser
    {
        string DirectoryMemberID { get; }
        string DirectoryMemberUniqueID { get; }
        string DisplayName { get; }
        string Email { get; }
        string FirstName { get; }
        string MiddleName { get; }
        string LastName { get; }
        string LoginName { get; }
        bool IsDeactivated { get; }
        bool IsExternal { get; }
        bool IsInExternalDirectory { get; }
        string Organization { get; }
    }
    public interface IERUUserContext
    {
        void ImpersonateUser(ERUBuiltInUserID userId, ERUParameterType parameterType);
        IERUMember LoggedInMember { get; }
    }
    public interface IERUVersion
    {
        int VersionNumber { get; }
        bool IsCurrentVersion { get; }
    }
    public interface IERUVote
    {
        int Choice { get; }
        bool IsWriteIn { get; }
        string WriteIn { get; }
    }
}
