/*
 * Turns the numeric codes and date strings of exported items into readable labels and DateTime
 * values, and decides per item type whether it is a document, whether its children are fetched, or
 * whether it is skipped. Every method is static and stateless, so they can be called in any order.
 * The int-based label methods map only the exact codes they list and fall back to a fixed text for
 * anything else. The date helpers parse with DateTime.TryParse and return DateTime.MinValue when
 * parsing fails, but throw when the input is too short or lacks a colon after the prefix.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    /// <summary>
    /// No access modifier, so the class is internal and visible only inside this assembly.
    /// </summary>
    static class LLUtils
    {
        /// <summary>
        /// Takes a raw int rather than the enum, so a caller can pass a stored subtype code
        /// directly; each case casts the enum member back to int to compare.
        /// </summary>
        public static string GetSubtypeText(int subtype)
        {
            // Groups follow product areas, and some group headings repeat. The same label text is
            // never reached twice because each enum member appears once.
            switch (subtype)
            {
                // Document Management
                case (int)LiveLinkType.Document:
                    return "Document";
                case (int)LiveLinkType.CompoundDocument:
                    return "Compound Document";
                case (int)LiveLinkType.TextDocument:
                    return "Text Document";
                case (int)LiveLinkType.Link:
                    return "Link";
                case (int)LiveLinkType.XMLDTD:
                    return "XML DTD";
                case (int)LiveLinkType.QueryFile:
                    return "Query File";

                // Discussions
                case (int)LiveLinkType.Topic:
                    return "Topic";
                case (int)LiveLinkType.Reply:
                    return "Reply";
                case (int)LiveLinkType.Discussion:
                    return "Discussion";
                case (int)LiveLinkType.DiscussionVolume:
                    return "Discussion Volume";
                
                // Tasks
                case (int)LiveLinkType.Task:
                    return "Task";
                case (int)LiveLinkType.TaskGroup:
                    return "Task Group";
                case (int)LiveLinkType.TaskList:
                    return "Task List";
                case (int)LiveLinkType.TaskListVolume:
                    return "Task List Volume";
                case (int)LiveLinkType.TaskMilestone:
                    return "Task Milestone";

                // Miscellaneous
                case (int)LiveLinkType.MeetingRoom:
                    return "Meeting Room";

                // Generation gets a label here even though SubTypeToIgnore also lists it, so a
                // label can exist for a type that is skipped.
                case (int)LiveLinkType.Alias:
                    return "Alias";
                case (int)LiveLinkType.Generation:
                    return "Generation";

                // Workspaces
	            case (int)LiveLinkType.EnterpriseWorkspace:
                    return "Enterprise Workspace";
	            case (int)LiveLinkType.PersonalWorkspace:
                    return "Personal Workspace";
	            case (int)LiveLinkType.BusinessWorkspace:
                    return "Business Workspace";
	            case (int)LiveLinkType.RelatedBusinessWorkspace:
                    return "Related Business Workspace";

                // News
	            case (int)LiveLinkType.Channel:
                    return "Channel";
	            case (int)LiveLinkType.ChannelVolume:
                    return "Channel Volume";
                case (int)LiveLinkType.News:
                    return "News";

                // Email Support
	            case (int)LiveLinkType.EmailContainer:
                    return "Compound Email";
	            case (int)LiveLinkType.Email:
                    return "Email";
	            case (int)LiveLinkType.EmailFolder:
                    return "Email Folder";

                // Discussions
	            case (int)LiveLinkType.Forum:
                    return "Forum";
	            case (int)LiveLinkType.ForumTopic:
                    return "Forum Topic";

                // Collaboration Workspace
	            case (int)LiveLinkType.ProjectWorkspace:
                    return "Project Workspace";
	            case (int)LiveLinkType.Project:
                    return "Project";

                // Blogs
	            case (int)LiveLinkType.BlogComment:
                    return "Blog Comment";
	            case (int)LiveLinkType.BlogComments:
                    return "Blog Comments";
	            case (int)LiveLinkType.BlogCommentsVolume:
                    return "Blog Comments Volume";
	            case (int)LiveLinkType.BlogCommentsWorkspace:
                    return "Blog Comments Workspace";
	            case (int)LiveLinkType.Blog:
                    return "Blog";
	            case (int)LiveLinkType.BlogEntry:
                    return "Blog Entry";

                // LLFAQ
	            case (int)LiveLinkType.FAQEntry:
                    return "FAQ Entry";
	            case (int)LiveLinkType.FAQ:
                    return "FAQ";

                // Document Management
	            case (int)LiveLinkType.Folder:
                    return "Folder";
	    
                // Contract Management
	            case (int)LiveLinkType.ContractManagementRepository:
                    return "Contract Management Repository";
	            case (int)LiveLinkType.ContractFile:
                    return "Contract File";
	            case (int)LiveLinkType.ContractFolder:
                    return "Contract Folder";
	            case (int)LiveLinkType.ContractDocument:
                    return "Contract Document";
	            case (int)LiveLinkType.Binder:
                    return "Binder";
	            
                // Live Link Communities
	            case (int)LiveLinkType.Community:
                    return "Community";
	            case (int)LiveLinkType.CommunityVolume:
                    return "Community Volume";
	            case (int)LiveLinkType.Library:
                    return "Library";

                // Email Support
	            case (int)LiveLinkType.MailArchive:
                    return "Mail Archive";
		        case (int)LiveLinkType.Mail:
                    return "Mail";

		        // Any unlisted code lands here, including Poll, Report and the other ignored
		        // subtypes that have no case of their own.
		        default:
                    return "Unknown type";
            }
        }
        /// <summary>
        /// Only the three exact codes match, so an in-between value such as 75 or an out-of-range
        /// value such as -1 returns "None" rather than the nearest level.
        /// </summary>
        public static string GetPriorityText(int priority)
        {
            switch (priority)
            {
                case 0:
                    return "Low";
                case 50:
                    return "Medium";
                case 100:
                    return "High";
                default:
                    return "None";
            }
        }
        /// <summary>
        /// Negative codes are the closed states (-2 cancelled, -1 completed) and 0 to 3 are the
        /// open ones; any other value, such as 4, returns "None".
        /// </summary>
        public static string GetTaskStatusText(int status)
        {
            switch (status)
            {
                case -2:
                    return "Cancelled";
                case -1:
                    return "Completed";
                case 0:
                    return "Pending";
                case 1:
                    return "In Process";
                case 2:
                    return "Issue";
                case 3:
                    return "On Hold";
                default:
                    return "None";
            }
        }
        /// <summary>
        /// Returns true for four container types: BusinessWorkspace, Project, Community and Binder.
        /// All four also return true in RetrieveVolumeSubFolders.
        /// </summary>
        public static bool RetrieveVolumeSubItems(LiveLinkType type)
        {
            switch (type)
            {
                case LiveLinkType.BusinessWorkspace: //Shared Workspace Ver 9.7
                    return true;
                case LiveLinkType.Project://Project Ver 9.7
                    return true;
                case LiveLinkType.Community://Community Ver 9.7
                    return true;
                case LiveLinkType.Binder: // Binder ver 16.0
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Has the same four types as RetrieveVolumeSubItems plus TaskList, Blog, Forum and FAQ,
        /// which return true here but false there.
        /// </summary>
        public static bool RetrieveVolumeSubFolders(LiveLinkType type)
        {
            switch (type)
            {
                case LiveLinkType.Project://Project Ver 9.7
                    return true;
                case LiveLinkType.TaskList://Task List
                    return true;
                case LiveLinkType.Community:
                    return true;
                case LiveLinkType.Blog:
                    return true;
                case LiveLinkType.Forum:
                    return true;
                case LiveLinkType.FAQ:
                    return true;
                case LiveLinkType.Binder: // Binder ver 16.0
                    return true;
                case LiveLinkType.BusinessWorkspace: //Shared Workspace Ver 9.7
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// CompoundDocument and Link are not counted as documents, while Email, EmailContainer,
        /// ContractDocument and QueryFile are.
        /// </summary>
        public static bool IsDocumentType(LiveLinkType type)
        {
            if (type == LiveLinkType.Document 
                || type == LiveLinkType.TextDocument
                || type == LiveLinkType.XMLDTD
                || type == LiveLinkType.Email
                || type == LiveLinkType.EmailContainer
                || type == LiveLinkType.ContractDocument
                || type == LiveLinkType.QueryFile
                )
                return true;
            return false;
        }

        /* Generation = Version 6.2.5, It's not needed anymore in 9.7, but it will be there
         * for migration purposes.
         * Poll = 9.7
         * Report = 9.7
         * Cluster 9.7
         * AppearanceXMLFolder 9.7
         * XPression 6.2.5
         * XPression 2 6.2.5
         */
        public static bool SubTypeToIgnore(LiveLinkType llSubType)
        {
            // Cases fall through so that all seven listed subtypes share one true result; every
            // other value, including unnamed int values cast to the enum, returns false.
            switch (llSubType)
            {
                case LiveLinkType.Generation:
                case LiveLinkType.Poll:
                case LiveLinkType.Report:
                case LiveLinkType.Cluster:
                case LiveLinkType.AppearanceXMLFolder:
                case LiveLinkType.XPression:
                case LiveLinkType.XPression2:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Expects a two-character prefix followed by "&lt;date&gt;:&lt;time&gt;". For
        /// "D:&lt;date&gt;:&lt;hh:mm:ss&gt;", the prefix is dropped, the text before the first
        /// colon becomes the date, and everything after it, still containing its own colons,
        /// becomes the time. A null input, one shorter than two characters, or one with no colon
        /// after the prefix throws instead of returning a default.
        /// </summary>
        public static DateTime GetDateTime(string llDateTime)
        {
            //Need to get rid of the D:
            llDateTime = llDateTime.Substring(2);
            // The date part must not itself contain a colon, because the split happens at the
            // first one.
            string date = llDateTime.Substring(0, llDateTime.IndexOf(":")).Trim();
            string hour = llDateTime.Substring(llDateTime.IndexOf(":") + 1).Trim();
            // TryParse overwrites this initial value in every case; on failure it writes
            // DateTime.MinValue, which equals new DateTime(0), so failed parses return MinValue.
            DateTime dateTime = new DateTime(0);
            // Uses the current culture, so whether a given date order parses, and how day and
            // month are read, depends on the machine running the export.
            DateTime.TryParse(date + " " + hour, out dateTime);
            return dateTime;
        }
        /// <summary>
        /// Reads a compact yyyyMMdd string. For example, characters 0–3, 4–5 and 6–7 of an
        /// eight-digit value become "yyyy/MM/dd" before parsing. Inputs shorter than eight
        /// characters throw ArgumentOutOfRangeException, and characters after the eighth are
        /// ignored.
        /// </summary>
        public static DateTime GetRMDate(string rmDate)
        {
            string year = rmDate.Substring(0, 4);
            string month = rmDate.Substring(4, 2);
            string day = rmDate.Substring(6, 2);
            DateTime dateTime = new DateTime(0);
            // Non-numeric or out-of-range parts, such as month 13, make TryParse fail and return
            // DateTime.MinValue.
            DateTime.TryParse(year + "/" + month + "/" + day, out dateTime);
            return dateTime;
        }
        /// <summary>
        /// Inherits every exception case of GetDateTime. When parsing fails, it returns the
        /// short-date text of DateTime.MinValue in the current culture rather than an empty string.
        /// </summary>
        public static string GetDate(string llDateTime)
        {
            return GetDateTime(llDateTime).ToShortDateString();
        }

    }
}
