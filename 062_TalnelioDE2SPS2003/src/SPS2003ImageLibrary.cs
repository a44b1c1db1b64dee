using System.Windows.Forms;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007SecLib;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.Net3;
using Talnelio.DE2.Common;
using Talnelio.DE2.Common.Security;

using PSAuthentication = Talnelio.Common.SPS2003Handler.PSAuthentication;
using PSVariableDefinition = Talnelio.Common.SPS2007Handler.PSVariableDefinition;
using SPRecycleItemsCondition = Talnelio.Common.SPS2003Handler.Security.SPRecycleItemsCondition;
using SPRecycleItemsConditionCollection = Talnelio.Common.SPS2003Handler.Security.SPRecycleItemsConditionCollection;
using SPRecycleItemsConditionType = Talnelio.Common.SPS2003Handler.Security.SPRecycleItemsConditionType;
using SPAlertCustomTemplate = Talnelio.Common.SPS2003Handler.Security.SPAlertCustomTemplate;
using SPAlertCustomTemplateCollection = Talnelio.Common.SPS2003Handler.Security.SPAlertCustomTemplateCollection;
using SPAlertEvents = Talnelio.Common.SPS2003Handler.Security.SPAlertEvents;
using SPAlertFormat = Talnelio.Common.SPS2003Handler.Security.SPAlertFormat;
using SPAlertFrequencyAttribute = Talnelio.Common.SPS2003Handler.Security.SPAlertFrequencyAttribute;
using SPAlertFrequencyType = Talnelio.Common.SPS2003Handler.Security.SPAlertFrequencyType;
using SPAlertTemplate = Talnelio.Common.SPS2003Handler.Security.SPAlertTemplate;
using SPAlertType = Talnelio.Common.SPS2003Handler.Security.SPAlertType;
using SPDiscussionFolderState = Talnelio.Common.SPS2003Handler.Security.SPDiscussionFolderState;
using SPDiscussionsView = Talnelio.Common.SPS2003Handler.SPDiscussionsView;
using SPDocumentLibraryAction = Talnelio.Common.SPS2003Handler.Security.SPDocumentLibraryAction;
using SPDocumentLibraryActionCollection = Talnelio.Common.SPS2003Handler.Security.SPDocumentLibraryActionCollection;
using SPEventType = Talnelio.Common.SPS2003Handler.SPEventType;
using SPField = Talnelio.Common.SPS2003Handler.Security.SPField;
using SPFieldChoice = Talnelio.Common.SPS2003Handler.SPFieldChoice;
using SPFieldGuid = Talnelio.Common.SPS2003Handler.SPFieldGuid;
using SPFieldLookup = Talnelio.Common.SPS2003Handler.SPFieldLookup;
using SPFieldUrl = Talnelio.Common.SPS2003Handler.SPFieldUrl;
using SPFormFile = Talnelio.Common.SPS2003Handler.SPFormFile;
using SPListTemplateType = Talnelio.Common.SPS2003Handler.SPListTemplateType;
using SPMemberType = Talnelio.Common.SPS2003Handler.Security.SPMemberType;
using SPPermission = Talnelio.Common.SPS2003Handler.Security.SPPermission;
using SPPermissionCollection = Talnelio.Common.SPS2003Handler.SPPermissionCollection;
using SPPermissionKind = Talnelio.Common.SPS2003Handler.SPPermissionKind;
using SPPermissionMask = Talnelio.Common.SPS2003Handler.Security.SPPermissionMask;
using SPPermissionMemberType = Talnelio.Common.SPS2003Handler.SPPermissionMemberType;
using SPPermissions = Talnelio.Common.SPS2003Handler.Security.SPPermissions;
using SPPrincipalType = Talnelio.Common.SPS2003Handler.SPPrincipalType;
using SPQueuedEventType = Talnelio.Common.SPS2003Handler.SPQueuedEventType;
using SPRoleAssignment = Talnelio.Common.SPS2003Handler.Security.SPRoleAssignment;
using SPRoleAssignmentCollection = Talnelio.Common.SPS2003Handler.Security.SPRoleAssignmentCollection;
using SPRoleDefinition = Talnelio.Common.SPS2003Handler.Security.SPRoleDefinition;
using SPRoleDefinitionCollection = Talnelio.Common.SPS2003Handler.Security.SPRoleDefinitionCollection;
using SPRoleDefinitionType = Talnelio.Common.SPS2003Handler.Security.SPRoleDefinitionType;
using SPUserCollection = Talnelio.Common.SPS2003Handler.SPUserCollection;
using SPGroupCollection = Talnelio.Common.SPS2003Handler.SPGroupCollection;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Image library list that adds a meeting-site restriction to the base copy rules.
	/// </summary>
	public class SPS2003ImageLibrary : SPS2003BaseList
	{
		public SPS2003ImageLibrary(ListCreationParamsStruct parameters)
			: base(parameters)
		{

		}


		public override bool CanAcceptCopyOfItem(InfoItem item)
		{
			// Non-catalog libraries on a meeting site that hold multiple data refuse every copy;
			// in all other cases the decision falls to the base list rules.
			return !(!IsCatalog && GetParentSite().IsMeetingSite && MultipleDataList) && base.CanAcceptCopyOfItem(item);
		}
	}
}
