/*
 * Static helpers for the rule-engine designer and for checking folders. They map SPS2003 target
 * types to display names and back, and decide which target type may sit under which parent. They
 * also format list-template numbers as "number (Name)" strings and parse them back. Formatting and
 * parsing share the bracket characters defined in the Verification region. The folder checks go
 * through DeploymentRulesSet.ResolvePath, so keyword paths are expanded before they are tested.
 */
namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	using Talnelio.Common;


	public static class Utils
	{
		#region Design Utils

		/// <summary>
		/// Returns the TargetType display name for a known SPS2003 type and null for any other
		/// type. If the display-name lookup throws, the catch block returns fixed short names
		/// instead, and string.Empty for an unknown type. A caller therefore sees null or empty
		/// depending on which path ran.
		/// </summary>
		public static string GetTypeDisplayName(Type type)
		{
			try
			{
				if (type == typeof(SPS2003VirtualServer)) return EnumDisplayNameAttribute.GetDisplayName(TargetType.VirtualServer);
				if (type == typeof(SPS2003RootWss)) return EnumDisplayNameAttribute.GetDisplayName(TargetType.RootSite);
				if (type == typeof(SPS2003Wss)) return EnumDisplayNameAttribute.GetDisplayName(TargetType.WSS);
				if (type == typeof(SPS2003Area)) return EnumDisplayNameAttribute.GetDisplayName(TargetType.Area);
				if (type == typeof(SPS2003AreaListing)) return EnumDisplayNameAttribute.GetDisplayName(TargetType.AreaListing);
				if (type == typeof(SPS2003Site)) return EnumDisplayNameAttribute.GetDisplayName(TargetType.Site);
				if (type == typeof(SPS2003DocumentLibrary)) return EnumDisplayNameAttribute.GetDisplayName(TargetType.DocLib);
				if (type == typeof(SPS2003ImageLibrary)) return EnumDisplayNameAttribute.GetDisplayName(TargetType.ImgLib);
				if (type == typeof(SPS2003List)) return EnumDisplayNameAttribute.GetDisplayName(TargetType.List);
				if (type == typeof(SPS2003Folder)) return EnumDisplayNameAttribute.GetDisplayName(TargetType.Folder);
				if (type == typeof(IDoNotDeployOption)) return EnumDisplayNameAttribute.GetDisplayName(TargetType.DoNotDeploy);

				return null;
			}
			catch
			{
				// Fallback names match the short forms that GetTypeFromDisplayName accepts, so a
				// name produced here can be turned back into its type.
				if (type == typeof(SPS2003VirtualServer)) return "VirtualServer";
				if (type == typeof(SPS2003RootWss)) return "RootSite";
				if (type == typeof(SPS2003Wss)) return "WSS";
				if (type == typeof(SPS2003Area)) return "Area";
				if (type == typeof(SPS2003Site)) return "Site";
				if (type == typeof(SPS2003DocumentLibrary)) return "DocLib";
				if (type == typeof(SPS2003ImageLibrary)) return "ImgLib";
				if (type == typeof(SPS2003List)) return "List";
				if (type == typeof(SPS2003Folder)) return "Folder";
				if (type == typeof(IDoNotDeployOption)) return "DoNotDeploy";
				if (type == typeof(SPS2003AreaListing)) return "AreaListing";
				
				return string.Empty;
			}
		}

		/// <summary>
		/// Comparison is exact and case-sensitive. Both the short name and a longer display form
		/// are accepted, for example "WSS" and "Sub Site" both give SPS2003Wss. Any other text,
		/// including null, returns null.
		/// </summary>
		public static Type GetTypeFromDisplayName(string type)
		{
			if (type == "VirtualServer" || type == "Web Application") return typeof(SPS2003VirtualServer);
			if (type == "RootSite" || type == "Site Collection") return typeof(SPS2003RootWss);
			if (type == "WSS" || type == "Sub Site") return typeof(SPS2003Wss);
			if (type == "Area") return typeof(SPS2003Area);
			if (type == "Site") return typeof(SPS2003Site);
			if (type == "DocLib" || type == "Document Library") return typeof(SPS2003DocumentLibrary);
			if (type == "ImgLib" || type == "Image Library") return typeof(SPS2003ImageLibrary);
			if (type == "List") return typeof(SPS2003List);
			if (type == "Folder" || type == "Folder/List") return typeof(SPS2003Folder);
			if (type == "DoNotDeploy" || type == "Do Not Deploy") return typeof(IDoNotDeployOption);
			if (type == "AreaListing" || type == "Area Listing") return typeof(SPS2003AreaListing);

			return null;
		}

		/// <summary>
		/// A null child or a DoNotDeploy child is accepted under any parent. Otherwise the child
		/// must appear in the parent's row below, and every unmatched parent, including null, gives
		/// false. For example, a Folder under an Area is false, while a Folder under a
		/// DocumentLibrary is true.
		/// </summary>
		public static bool IsLegalDeploymentType(Type parentType, Type childType)
		{
			if (childType == typeof(IDoNotDeployOption) || childType == null) return true;

			// A virtual server may contain only root sites and sites.
			if (parentType == typeof(SPS2003VirtualServer)) return childType == typeof(SPS2003RootWss) || childType == typeof(SPS2003Site);
			if (parentType == typeof(SPS2003RootWss) || parentType == typeof(SPS2003Wss) || parentType == typeof(SPS2003Site))
				return childType == typeof(SPS2003Wss) || childType == typeof(SPS2003Site) || childType == typeof(SPS2003DocumentLibrary) || childType == typeof(SPS2003ImageLibrary) || childType == typeof(SPS2003List) || childType == typeof(SPS2003Folder);

			// Areas, including the home area, take sub-areas and lists but not folders or sites.
			if (parentType == typeof(SPS2003Area) || parentType == typeof(SPS2003HomeArea))
				return childType == typeof(SPS2003Area) || childType == typeof(SPS2003DocumentLibrary) || childType == typeof(SPS2003ImageLibrary) || childType == typeof(SPS2003List);

			// List-like containers and folders may hold only folders.
			if (parentType == typeof(SPS2003DocumentLibrary) || parentType == typeof(SPS2003ImageLibrary) || parentType == typeof(SPS2003List) || parentType == typeof(SPS2003Folder))
				return childType == typeof(SPS2003Folder);

			if (parentType == typeof(IDoNotDeployOption)) return childType == typeof(IDoNotDeployOption);

			return false;
		}

		/// <summary>
		/// SPS2003AreaListing counts as a list type here, alongside the base list and the concrete
		/// list classes.
		/// </summary>
		public static bool IsListType(Type type)
		{
			return type == typeof(SPS2003BaseList) || type == typeof(SPS2003List) || type == typeof(SPS2003DocumentLibrary) || type == typeof(SPS2003ImageLibrary)
				|| type == typeof(SPS2003AreaListing);
		}

		public static bool IsListSubItem(Type type)
		{
			return type == typeof(SPS2003Folder);
		}

		public static bool IsSiteType(Type type)
		{
			// SPS2003Area is treated as a site type here, even though its legal children differ
			// from those of the other site types.
			return type == typeof(SPS2003Site) || type == typeof(SPS2003RootWss) || type == typeof(SPS2003Wss) || type == typeof(SPS2003Area);
		}

		public static List<object> GetServerTemplatesDisplayNames()
		{
			var templatesDisplayNames = new List<object>();
			// Enum.GetValues can return the same numeric value under several member names. The set
			// ensures that each value is added once.
			var presentedTemplates = new System.Collections.Generic.HashSet<Talnelio.Common.SPS2003Handler.SPListTemplateType>();

			foreach (Talnelio.Common.SPS2003Handler.SPListTemplateType type in Enum.GetValues(typeof(Talnelio.Common.SPS2003Handler.SPListTemplateType)))
			{
				if (!presentedTemplates.Contains(type))
				{
					// The list holds formatted strings such as "n (Name)", typed as object, in the
					// order Enum.GetValues returns them.
					templatesDisplayNames.Add(GetServerTemplateDisplayName((int)type));
					presentedTemplates.Add(type);
				}
			}

			return templatesDisplayNames;
		}

		/// <summary>
		/// Builds "value (Name)" using the bracket characters defined below. A value with no case
		/// returns just its digits, because displayName stays empty and only the number is kept. A
		/// few names differ from their enum member names, for example PagesLibrary gives
		/// "Publishing Pages Library".
		/// </summary>
		public static string GetServerTemplateDisplayName(int value)
		{
			int intValue = value;
			string displayName = "";

			switch (intValue)
			{
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.NoListTemplate: displayName = "NoListTemplate"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.InvalidType: displayName = "InvalidType"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.GenericList: displayName = "GenericList"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DocumentLibrary: displayName = "DocumentLibrary"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Survey: displayName = "Survey"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Links: displayName = "Links"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Announcements: displayName = "Announcements"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Contacts: displayName = "Contacts"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Events: displayName = "Events"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Tasks: displayName = "Tasks"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DiscussionBoard: displayName = "DiscussionBoard"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.PictureLibrary: displayName = "PictureLibrary"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DataSources: displayName = "DataSources"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.WebTemplateCatalog: displayName = "WebTemplateCatalog"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.UserInformation: displayName = "UserInformation"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.WebPartCatalog: displayName = "WebPartCatalog"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.ListTemplateCatalog: displayName = "ListTemplateCatalog"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.XMLForm: displayName = "XMLForm"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.MasterPageCatalog: displayName = "MasterPageCatalog"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.NoCodeWorkflows: displayName = "NoCodeWorkflows"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.WorkflowProcess: displayName = "WorkflowProcess"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.WebPageLibrary: displayName = "WebPageLibrary"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.CustomGrid: displayName = "CustomGrid"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.SolutionCatalog: displayName = "SolutionCatalog"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.NoCodePublic: displayName = "NoCodePublic"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.ThemeCatalog: displayName = "ThemeCatalog"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DataConnectionLibrary: displayName = "DataConnectionLibrary"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.WorkflowHistory: displayName = "WorkflowHistory"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.GanttTasks: displayName = "GanttTasks"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Meetings: displayName = "Meetings"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Agenda: displayName = "Agenda"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.MeetingUser: displayName = "MeetingUser"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Decision: displayName = "Decision"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.MeetingObjective: displayName = "MeetingObjective"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.TextBox: displayName = "TextBox"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.ThingsToBring: displayName = "ThingsToBring"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.HomePageLibrary: displayName = "HomePageLibrary"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.PortalSitesList: displayName = "PortalSitesList"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Posts: displayName = "Posts"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Comments: displayName = "Comments"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Categories: displayName = "Categories"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Facility: displayName = "Facility"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Whereabouts: displayName = "Whereabouts"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.CallTrack: displayName = "CallTrack"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Circulation: displayName = "Circulation"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Timecard: displayName = "Timecard"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Holidays: displayName = "Holidays"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.IMEDic: displayName = "IMEDic"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.ExternalList: displayName = "ExternalList"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.PagesLibrary: displayName = "Publishing Pages Library"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.IssueTracking: displayName = "IssueTracking"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.AdminTasks: displayName = "AdminTasks"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.HealthRules: displayName = "HealthRules"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.HealthReports: displayName = "HealthReports"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.LanguageAndTranslators: displayName = "Translation List"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.PersonalDocumentLibrary: displayName = "PersonalDocumentLibrary"; break;
				case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.PrivateDocumentLibrary: displayName = "PrivateDocumentLibrary"; break;
				// Slide Library
				case 2100: displayName = "Slide Library"; break;
			}

			// The space before the opening bracket matters: GetServerTemplateFromDisplayName
			// removes it along with the bracket part.
			if (displayName != "")
				return intValue.ToString() + ' ' + GetEnumFullValuesOpenBrackets + displayName + GetEnumFullValuesCloseBrackets;
			else
				return intValue.ToString() + displayName;
		}

		/// <summary>
		/// Reverses GetServerTemplateDisplayName. For "42 (Links)", the last '(' is at index 3,
		/// Substring(0, 2) gives "42", and the result is 42. Text without a bracket, such as "42",
		/// is parsed whole. Anything that does not parse as an integer returns -1.
		/// </summary>
		public static int GetServerTemplateFromDisplayName(string displayName)
		{
			string tempDisplayName = displayName;
			var index = tempDisplayName.LastIndexOf(GetEnumFullValuesOpenBrackets);
			if (index != -1)
				tempDisplayName = tempDisplayName.Substring(0, index - 1);

			int intValue;
			if (int.TryParse(tempDisplayName, out intValue))
				return intValue;
			else
				return -1;
		}

		#endregion

		#region Verification

		/// <summary>
		/// Shared by the formatting and parsing methods, so changing one bracket means changing how
		/// both sides read and write.
		/// </summary>
		internal static char GetEnumFullValuesOpenBrackets { get { return '('; } }
		internal static char GetEnumFullValuesCloseBrackets { get { return ')'; } }

		/// <summary>
		/// Returns "intValue (MemberName)" for a defined enum value, and returns the original value
		/// unchanged when Enum.GetName finds no member. The enum's underlying type must be int,
		/// because the unboxing cast to int throws otherwise.
		/// </summary>
		internal static object GetEnumFullDisplayName(Type enumType, object value)
		{
			var shortName = Enum.GetName(enumType, value);

			if (!string.IsNullOrEmpty(shortName))
			{
				object intValue = (int)Enum.Parse(enumType, shortName);
				return (intValue != null ? intValue.ToString() : null) + ' ' + GetEnumFullValuesOpenBrackets + shortName +
					   GetEnumFullValuesCloseBrackets;
			}

			return value;
		}

		/// <summary>
		/// The DirectoryInfo is only constructed, not checked for existence. Any exception from
		/// path resolution or construction, such as a null path or illegal characters, gives null.
		/// </summary>
		public static DirectoryInfo GetRuleSetDirectory(string ruleSetPath, string projectPath)
		{
			try
			{
				return new DirectoryInfo(DeploymentRulesSet.ResolvePath(ruleSetPath, projectPath));
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Returns only the failing paths, each mapped to a short reason; paths that pass are
		/// absent, so an empty dictionary means every path is usable. A repeated path keeps its
		/// last reason.
		/// </summary>
		public static Dictionary<string, string> FindBadPaths(string projectPath, IEnumerable<string> paths)
		{
			var result = new Dictionary<string, string>();
			foreach (var path in paths)
			{
				var directory = GetRuleSetDirectory(path, projectPath);
				try
				{
					if (directory == null)
					{
						result[path] = "The path is not of a legal form";
						continue;
					}
					// Listing the directory's entries forces a real access, which surfaces missing
					// folders and permission errors.
					directory.GetFileSystemInfos();
				}
				catch (UnauthorizedAccessException)
				{
					result[path] = "Unauthorized Access";
				}
				catch (DirectoryNotFoundException)
				{
					result[path] = "Directory Not Found";
				}
				catch (IOException ex)
				{
					// Only this message text is recorded. Other IOExceptions leave the path out of
					// the result, and exception types not caught here propagate to the caller.
					if (ex.Message.Contains("The directory name is invalid"))
					{
						result[path] = "The directory name is invalid";
					}
				}
			}
			return result;
		}
		#endregion

	}
}
