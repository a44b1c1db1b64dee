/*
 * Supplies fixed property descriptors for sites and lists, turns item objects into readable type
 * labels, and rewrites file and folder names into forms the SharePoint server will accept.
 * GetItemTypeText tests the item's runtime type and hands lists to GetListTypeFromServerTemplate
 * for a template-based label. Each name cleaner has a public overload that drops the message text
 * and a protected virtual overload that builds the cleaned name and an error message together.
 * Both cleaners resolve an IInvalidCharsMap from the IoC container on every call and use an
 * underscore in place of a bad character when no map is registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using System.Text;
using System.IO;

using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MetaData;
using System.Collections.ObjectModel;
using Microsoft.SharePoint.Client;

using Talnelio.Common.IoC;
using Talnelio.Common.SPS2003Handler;
using PropertyType = Talnelio.DE2.BusinessLogic.PropertyType;

namespace Talnelio.DE2.SPS2003
{
	public partial class SPS2003InfoStore : InfoStore
	{
        #region Consts

        /// <summary>
        /// Created/Modified descriptors are plain InfoItemProperty instances with no description
        /// text, typed as text for the user fields and DateTime for the timestamps.
        /// </summary>
        public static readonly InfoItemProperty CreatedByProperty = new InfoItemProperty("Author", "Created By", null, PropertyType.Text);
        public static readonly InfoItemProperty ModifiedByProperty = new InfoItemProperty("Editor", "Modified By", null, PropertyType.Text);
        public static readonly InfoItemProperty CreatedProperty = new InfoItemProperty("Created", "Created", null, PropertyType.DateTime);
        public static readonly InfoItemProperty ModifiedProperty = new InfoItemProperty("Modified", "Modified", null, PropertyType.DateTime);


        /// <summary>
        /// These two are built as SPS2003InfoItemProperty but declared as the base
        /// InfoItemProperty, so callers reach only base members unless they cast.
        /// </summary>
        public static readonly InfoItemProperty EnableQuickLaunchProperty = new SPS2003InfoItemProperty("Quick Launch", "Display in Quick Launch", @"Specify whether a link to this list appears in the Quick Launch.", PropertyType.Boolean);
        public static readonly InfoItemProperty SupportsVersionsProperty = new SPS2003InfoItemProperty("Support Versions", "Support Versions", null, PropertyType.Boolean);
        public static readonly SPS2003InfoItemProperty ContentApprovalProperty = new SPS2003InfoItemProperty("Content Approval", "Content Approval", @"Specify whether new items or changes to existing items should remain in a draft state until they have been approved.", PropertyType.Boolean);
        public static readonly SPS2003InfoItemProperty AllowMultiResponsesProperty = new SPS2003InfoItemProperty("Allow Multi Responses", "Allow Multi Responses", @"Specify whether users can respond to the same survey multiple times.", PropertyType.Boolean);
        public static readonly SPS2003InfoItemProperty SupportAttachmentsProperty = new SPS2003InfoItemProperty("Support Attachments", "Support Attachments", @"Specify whether users can attach files to items in this list.", PropertyType.Boolean);
        public static readonly SPS2003InfoItemProperty SupportContentTypeProperty = new SPS2003InfoItemProperty("Support Content Type", "Support Content Type", @"Specify whether to allow the management of content types on this document library. Each content type will appear on the new button and can have a unique set of columns, workflows and other behaviors.", PropertyType.Boolean);
        public static readonly SPS2003InfoItemProperty SupportFoldersProperty = new SPS2003InfoItemProperty("Support Folders", "Support Folders", @"Specify whether the ""New Folder"" command appears on the New menu. Changing this setting does not affect existing folders.", PropertyType.Boolean);
        public static readonly SPS2003InfoItemProperty EnableMinorVersionProperty = new SPS2003InfoItemProperty("Enable Minor Version", "Enable Minor Version", @"If versioning is enabled for the document library, gets or sets a Boolean value that specifies whether minor versions are enabled.", PropertyType.Boolean);
	    /// <summary>
	    /// DescriptionProperty, SiteDescriptionProperty and SiteChildrenDescriptionProperty all use
	    /// the internal name "Description" and differ in their description text and the positional
	    /// flags passed after the type.
	    /// </summary>
	    public static readonly SPS2003InfoItemProperty DescriptionProperty = new SPS2003InfoItemProperty("Description", "Description", @"Type descriptive text that will help site visitors use this list.",
												  PropertyType.Note, true, true, true, false, null, false, true, false, false);

        public static readonly SPS2003InfoItemProperty SiteDescriptionProperty = new SPS2003InfoItemProperty("Description", "Description", "Site's Description",
                                                  PropertyType.Note, false, false, true, false, null, false, true, false, false);

        public static readonly SPS2003InfoItemProperty SiteIsMeetingSiteProperty = new SPS2003InfoItemProperty("MeetingSite", "Meeting Site", "Is site a meeting site",
                                                  PropertyType.Boolean, false, false, false);

        public static readonly SPS2003InfoItemProperty SiteIsDocumentWorkspaceSiteProperty = new SPS2003InfoItemProperty("DocumentSite", "Document Site", "Is site a document workspace site",
                                                  PropertyType.Boolean, false, false, false, false, false);

        public static readonly SPS2003InfoItemProperty SiteTemplateNameProperty = new SPS2003InfoItemProperty("Template Name", "Template Name", "Site's Template Name",
                                                  PropertyType.Note, false, false, false);

        /// <summary>
        /// SiteTitleProperty and ListTitleProperty pass identical arguments apart from the
        /// description text.
        /// </summary>
        public static readonly SPS2003InfoItemProperty SiteTitleProperty = new SPS2003InfoItemProperty("Title", "Title", "Site's Title",
                                                  PropertyType.Note, false, false, true);

        public static readonly SPS2003InfoItemProperty ListTitleProperty = new SPS2003InfoItemProperty("Title", "Title", "List's Title", PropertyType.Note, false, false, true);

        public static readonly SPS2003InfoItemProperty ListBaseTypeProperty = new SPS2003InfoItemProperty("BaseType", "Base Type", "List's Base Type", PropertyType.Note, false, false, false);

        public static readonly SPS2003InfoItemProperty SiteChildrenDescriptionProperty = new SPS2003InfoItemProperty("Description", "Description", "Site's children Description",
                                                  PropertyType.Note, false, false, false);

        public static readonly SPS2003InfoItemProperty RequireCheckOutProperty = new SPS2003InfoItemProperty("RequireCheckOut", "Require Check Out", @"Specify whether users must check out documents before making changes in this library",
                                                                              PropertyType.Boolean, false, false, true);

        /// <summary>
        /// The only Choice-typed descriptor here; its allowed values are Reader, Author and
        /// Approver, passed as the list argument.
        /// </summary>
        public static readonly SPS2003InfoItemProperty DraftVersionVisibilityProperty = new SPS2003InfoItemProperty("DraftVersionVisibilityProperty", "Draft version visibility", @"Specify which users should be able to view drafts in this document library",
		                                                                      PropertyType.Choice, false, false, true, true, new List<string>() { "Reader", "Author", "Approver" }, false, false, true, false);

        #endregion

        /// <summary>
        /// Checks run top to bottom and the first match wins, so an object that passes more than
        /// one test gets the earliest label; root site collections are tested before plain sites.
        /// </summary>
        public override string GetItemTypeText(InfoItem item)
        {
            if (item is SPS2003VirtualServer)
                return "Virtual Server";
            if (item is SPS2003RootWss)
                return "Site Collection";
            if (item is SPS2003Wss)
                return "Site";
            if (item is SPS2003Area)
                return "Area";
            // Lists are labelled by their server template number rather than by class, e.g. a
            // DocumentLibrary template gives "Document Library".
            if (item is SPS2003BaseList)
                return GetListTypeFromServerTemplate(((SPS2003BaseList)item).ServerTemplate);
            if (item is SPS2003Folder)
                return "Folder";
            // The cast and GetParentList call run only after the type test passes, because &&
            // short-circuits; files whose parent list has any other base type fall through to
            // "Item".
            if (item is SPS2003File &&
                ((SPS2003File)item).GetParentList().BaseType == (int)SPBaseType.GenericList)
                return "File";
            return "Item";
        }

        #region Overrides

        /// <summary>
        /// The empty string assigned here is overwritten, since the protected overload always
        /// assigns its out parameter.
        /// </summary>
        public string GetValidSPSFileName(string name, bool isPage)
        {
            var error = string.Empty;
            return GetValidSPSFileName(name, out error, isPage);
        }

        /// <summary>
        /// Steps run in a fixed order: URL-decode, collapse dot runs, replace leading dots, replace
        /// each illegal character one at a time, then trim. The error stays null when nothing was
        /// changed.
        /// </summary>
        protected virtual string GetValidSPSFileName(string name, out string error, bool isSitePage)
        {
            error = null;
            var replaceChar = "_";
            var invalidChar = "";
            var result = Utils.UrlDecode(name);
            var mapper = Talnelio.Common.IoC.Container.Current.Resolve<IInvalidCharsMap>();

            // String.Replace works left to right without overlap, so "a...b" becomes "a..b" on the
            // first pass and "a.b" on the second; the loop repeats until no pair remains.
            while (result.IndexOf("..") != -1)
            {
                result = result.Replace("..", ".");
                error = "File name contains illegal character set '..'.";
            }
            // The message here replaces any earlier '..' message. All leading dots are stripped
            // and one underscore is prefixed, so ".hidden" becomes "_hidden".
            if (result.StartsWith("."))
            {
                if (error != null)
                    error = "File name cannot start with '.'";
                else
                    error = "File name cannot start with '.'";
                result = "_" + result.TrimStart(StringSplits.Period);
            }

            // The helper returns -1 when the leaf name has no illegal character; isSitePage is
            // passed through so it can apply page-specific rules. The string is rescanned from
            // scratch after each replacement, so the mapped replacement must not itself be illegal
            // or the loop never ends.
            int index = SPSUtils.IndexOfIllegalCharInUrlLeafName(result, isSitePage, SPSFileInvalidCharacters.ToList());
            while (index > -1)
            {
                // Only set when no dot-related message exists, so those earlier messages take
                // precedence.
                if (string.IsNullOrEmpty(error))
                    error = "File name contains illegal character(s).";
                // Without a mapper, replaceChar keeps its initial "_"; with one, each offending
                // character is looked up separately, and a multi-character mapping shifts later
                // positions, which the rescan handles.
                if (mapper != null)
                {
                    invalidChar = result[index].ToString();
                    replaceChar = mapper.GetMapping(invalidChar);
                }
                result = GetValidNameReplacingInvalidChar(replaceChar, result, index);
                index = SPSUtils.IndexOfIllegalCharInUrlLeafName(result, isSitePage, SPSFileInvalidCharacters.ToList());
            }

            // Trimming happens after all replacements, so leading or trailing spaces are removed
            // from the final name only.
            return result.Trim();
        }

        /// <summary>
        /// Splices newChar in place of the single character at illegalCharIndex, which must lie in
        /// 0..Length-1; e.g. ("_", "a:b", 1) gives "a_b". All three branches give the same result
        /// as the general middle case.
        /// </summary>
        private static string GetValidNameReplacingInvalidChar(string newChar, string destName, int illegalCharIndex)
        {
            if (illegalCharIndex == 0)
                destName = newChar + destName.Substring(1);
            else if (illegalCharIndex == destName.Length - 1)
                destName = destName.Substring(0, destName.Length - 1) + newChar;
            else destName = destName.Substring(0, illegalCharIndex) + newChar + destName.Substring(illegalCharIndex + 1);
            return destName;
        }

        /// <summary>
        /// Drops the message; the empty string assigned here is overwritten by the out parameter.
        /// </summary>
        public string GetValidSPSFolderName(string folderName, string[] blockedExtensions)
        {
            var error = string.Empty;
            return GetValidSPSFolderName(folderName, blockedExtensions, out error);
        }

        /// <summary>
        /// Name-level checks (_vti_, dots, leading and trailing characters, reserved endings,
        /// blocked extensions) run before the per-character pass, then the result is trimmed and an
        /// empty name becomes "(Untitled)". Messages are mostly appended, one per line separated by
        /// \r\n.
        /// </summary>
        protected virtual string GetValidSPSFolderName(string folderName, string[] blockedExtensions, out string error)
        {
            // A null list is treated as empty so the blocked-extension loop simply runs zero
            // times.
            if (blockedExtensions == null)
            {
                blockedExtensions = Talnelio.Common.Collection.EmptyArray<string>.Instance;
            }
            error = null;
            string result = folderName;
            var isAutomaticallyModefied = false;
            // When the marker is found the whole name is lowercased, so "My_VTI_Docs" becomes
            // "my_docs".
            if (result.Trim().ToLower().Contains("_vti_"))
            {
                isAutomaticallyModefied = true;
                result = result.ToLower().Replace("_vti_", "_");
                error = "Folder name cannot contain '_vti_'\r\n";
            }

            while (result.IndexOf("..") != -1)
            {
                isAutomaticallyModefied = true;
                result = result.Replace("..", ".");
            }
			if (isAutomaticallyModefied)
				error = "Folder name cannot contain '..'";

            // All trailing dots are removed and one underscore appended, so "notes." becomes
            // "notes_".
            if (result.EndsWith("."))
            {
				if (error != null)
					error = error + "\r\nFolder name cannot end with '.'";
				else
					error = "Folder name cannot end with '.'";
                result = result.TrimEnd(StringSplits.Period) + "_";
            }

            // All leading dots are removed and one underscore prefixed, so ".cfg" becomes "_cfg".
            if (result.StartsWith("."))
            {
				if (error != null)
					error = error + "\r\nFolder name cannot start with '.'";
				else
					error = "Folder name cannot start with '.'";
				result = "_" + result.TrimStart(StringSplits.Period);
            }

            // A leading tilde adds a message naming both forbidden leading characters and prefixes
            // an underscore.
            if (result.StartsWith("~"))
            {
                if (error != null)
                    error = error + "\r\nFolder names can't begin with: . ~";
                else
                    error = "Folder names can't begin with: . ~";
                result = "_" + result.TrimStart(StringSplits.Period);
            }

            // Each matching reserved ending appends an underscore, and there is no break, so
            // several endings can apply; after a match the comparison string becomes the extended
            // name, so later endings are tested against it.
            string trimmedLower = result.Trim().ToLower();
            foreach (string ending in Constants.SPSFoldersInvalidEndings)
            {
                if (trimmedLower.EndsWith(ending, StringComparison.CurrentCultureIgnoreCase))
                {
                    result += "_";
                    trimmedLower = result;
                    if (error != null)
                        error = error + string.Format("\r\nFolder name cannot end with '{0}'", ending);
                    else error = string.Format("Folder name cannot end with '{0}'", ending);
                }
            }

            // Extensions given without a dot get one, so "exe" and ".exe" both test for ".exe";
            // only the first matching extension appends an underscore because of the break.
            foreach (string blockedExtension in blockedExtensions)
            {
                string extensionLower = blockedExtension.StartsWith(".") ? blockedExtension : ("." + blockedExtension);
                if (trimmedLower.EndsWith(extensionLower, StringComparison.CurrentCultureIgnoreCase))
                {
                    result += "_";
                    if (error != null)
                        error = error + string.Format("\r\nFolder name cannot end with '{0}' - it is a blocked extension.", extensionLower);
                    else error = string.Format("Folder name cannot end with '{0}' - it is a blocked extension.", extensionLower);
                    break;
                }
            }

            // Decoding happens only here, after the name-level checks, so the per-character pass
            // below is the step that sees decoded characters.
            var mapper = Talnelio.Common.IoC.Container.Current.Resolve<IInvalidCharsMap>();
            var newName = Utils.UrlDecode(result);
            var sb = new StringBuilder();
            var invalidCharFound = false;
            char[] invalidChars = Constants.SPSFoldersInvalidChars;
            foreach (var ch in newName)
            {
                // Control characters (below the space, code 32) and any character in the
                // configured set count as invalid; each is replaced on its own, via the mapper's
                // char overload when one exists.
                if (ch < ' ' ||
                    Array.IndexOf(invalidChars, ch) >= 0)
                {
                    invalidCharFound = true;
                    if (mapper != null)
                        sb.Append(mapper.GetMapping(ch));
                    else
                        sb.Append('_');
                }
                else
                {
                    sb.Append(ch);
                }
            }
            if (invalidCharFound)
            {
                if (error != null)
                    error = error + "\r\nFolder name contains illegal character.";
                else
                    error = "Folder name contains illegal character.";
            }
            // If nothing but whitespace remains after replacement and trimming, the fixed
            // placeholder "(Untitled)" is returned instead of an empty name.
            result = sb.ToString().Trim();
            if (result.Trim().Length == 0)
            {
                result = "(Untitled)";
            }
            return result;
        }

        /// <summary>
        /// Maps a server template number to a display label; any number not listed, including
        /// values outside the enum, yields "List".
        /// </summary>
        private static string GetListTypeFromServerTemplate(int serverTemplate)
        {
            switch (serverTemplate)
            {
                case (int)SPListTemplateType.InvalidType:
                    return "InvalidType";
                case (int)SPListTemplateType.GenericList:
                    return "Custom List";
                case (int)SPListTemplateType.DocumentLibrary:
                    return "Document Library";
                case (int)SPListTemplateType.Survey:
                    return "Survey";
                case (int)SPListTemplateType.Links:
                    return "Links";
                case (int)SPListTemplateType.Announcements:
                    return "Announcements";
                case (int)SPListTemplateType.Contacts:
                    return "Contacts";
                case (int)SPListTemplateType.Events:
                    return "Events";
                case (int)SPListTemplateType.Tasks:
                    return "Tasks";
                case (int)SPListTemplateType.DiscussionBoard:
                    return "Discussion Board";
                case (int)SPListTemplateType.PictureLibrary:
                    return "Picture Library";
                case (int)SPListTemplateType.DataSources:
                    return "Data Sources";
                case (int)SPListTemplateType.WebTemplateCatalog:
                    return "Web Template Catalog";
                case (int)SPListTemplateType.UserInformation:
                    return "User Information";
                case (int)SPListTemplateType.WebPartCatalog:
                    return "Web Part Catalog";
                case (int)SPListTemplateType.ListTemplateCatalog:
                    return "List Template Catalog";
                case (int)SPListTemplateType.XMLForm:
                    return "Form Library";
                case (int)SPListTemplateType.MasterPageCatalog:
                    return "Master Page Catalog";
                case (int)SPListTemplateType.NoCodeWorkflows:
                    return "No Cod eWorkflows";
                case (int)SPListTemplateType.WorkflowProcess:
                    return "Workflow Process";
                case (int)SPListTemplateType.WebPageLibrary:
                    return "Pages Library";
                case (int)SPListTemplateType.CustomGrid:
                    return "Grid";
                case (int)SPListTemplateType.DataConnectionLibrary:
                    return "Data Connection Library";
                case (int)SPListTemplateType.WorkflowHistory:
                    return "Workflow History";
                case (int)SPListTemplateType.GanttTasks:
                    return "Gantt Tasks";
                case (int)SPListTemplateType.Meetings:
                    return "Meetings";
                case (int)SPListTemplateType.Agenda:
                    return "Agenda";
                case (int)SPListTemplateType.MeetingUser:
                    return "Meeting User";
                case (int)SPListTemplateType.Decision:
                    return "Decision";
                case (int)SPListTemplateType.MeetingObjective:
                    return "Meeting Objective";
                case (int)SPListTemplateType.TextBox:
                    return "TextBox";
                case (int)SPListTemplateType.ThingsToBring:
                    return "Things To Bring";
                case (int)SPListTemplateType.HomePageLibrary:
                    return "HomePage Library";
                case (int)SPListTemplateType.PortalSitesList:
                    return "Portal Sites List";
                case (int)SPListTemplateType.Posts:
                    return "Posts";
                case (int)SPListTemplateType.Comments:
                    return "Comments";
                case (int)SPListTemplateType.Categories:
                    return "Categories";
                case (int)SPListTemplateType.IssueTracking:
                    return "Issue Tracking";
                case (int)SPListTemplateType.AdminTasks:
                    return "Admin Tasks";
                case (int)SPListTemplateType.PersonalDocumentLibrary:
                    return "Personal Document Library";
                case (int)SPListTemplateType.PrivateDocumentLibrary:
                    return "Private Document Library";
                default:
                    return "List";
            }
        }
        #endregion
    }

}
