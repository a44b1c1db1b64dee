using System;
using System.Collections.Generic;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    static class LLUtils
    {
        public static string GetSubtypeText(int subtype)
        {
            switch (subtype)
            {
                // Document Management
                case 144:
                    return "Document";
                case 136:
                    return "Compound Document";
                case 145:
                    return "Text Document";
                case 140:
                    return "Link";
                case 335:
                    return "XML DTD";
                case 296:
                    return "Query File";

                // Discussions
                case 130:
                    return "Topic";
                case 134:
                    return "Reply";
                case 215:
                    return "Discussion";
                case 143:
                    return "Discussion Volume";
                
                // Tasks
                case 206:
                    return "Task";
                case 205:
                    return "Task Group";
                case 204:
                    return "Task List";
                case 210:
                    return "Task List Volume";
                case 212:
                    return "Task Milestone";

                // Miscellaneous
                case 666:
                    return "Meeting Room";

                case 1:
                    return "Alias";
                case 2:
                    return "Generation";

                // Workspaces
	            case 141:
                    return "Enterprise Workspace";
	            case 142:
                    return "Personal Workspace";
	            case 848:
                    return "Business Workspace";
	            case 854:
                    return "Related Business Workspace";

                // News
	            case 207:
                    return "Channel";
	            case 209:
                    return "Channel Volume";
                case 208:
                    return "News";

                // Email Support
	            case 557:
                    return "Compound Email";
	            case 749:
                    return "Email";
	            case 751:
                    return "Email Folder";

                // Discussions
	            case 123469:
                    return "Forum";
	            case 123470:
                    return "Forum Topic";

                // Collaboration Workspace
	            case 201:
                    return "Project Workspace";
	            case 202:
                    return "Project";

                // Blogs
	            case 348:
                    return "Blog Comment";
	            case 346:
                    return "Blog Comments";
	            case 345:
                    return "Blog Comments Volume";
	            case 347:
                    return "Blog Comments Workspace";
	            case 356:
                    return "Blog";
	            case 357:
                    return "Blog Entry";

                // LLFAQ
	            case 123476:
                    return "FAQ Entry";
	            case 123475:
                    return "FAQ";

                // Document Management
	            case 0:
                    return "Folder";
	    
                // Contract Management
	            case 31109:
                    return "Contract Management Repository";
	            case 31067:
                    return "Contract File";
	            case 31108:
                    return "Contract Folder";
	            case 31068:
                    return "Contract Document";
	            case 31066:
                    return "Binder";
	            
                // Live Link Communities
	            case 3030202:
                    return "Community";
	            case 3030201:
                    return "Community Volume";
	            case 3030329:
                    return "Library";

                // Email Support
	            case 3030331:
                    return "Mail Archive";
		        case 3030130:
                    return "Mail";

		        default:
                    return "Unknown type";
            }
        }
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
        public static DateTime GetDateTime(string llDateTime)
        {
            //Need to get rid of the D:
            llDateTime = llDateTime.Substring(2);
            string date = llDateTime.Substring(0, llDateTime.IndexOf(":")).Trim();
            string hour = llDateTime.Substring(llDateTime.IndexOf(":") + 1).Trim();
            DateTime dateTime = new DateTime(0);
            DateTime.TryParse(date + " " + hour, out dateTime);
            return dateTime;
        }
        public static DateTime GetRMDate(string rmDate)
        {
            string year = rmDate.Substring(0, 4);
            string month = rmDate.Substring(4, 2);
            string day = rmDate.Substring(6, 2);
            DateTime dateTime = new DateTime(0);
            DateTime.TryParse(year + "/" + month + "/" + day, out dateTime);
            return dateTime;
        }
        public static string GetDate(string llDateTime)
        {
            return GetDateTime(llDateTime).ToShortDateString();
        }

    }
}
