/*
 * Image library list whose copy acceptance adds one restriction on top of the base list rules.
 */
using System.Windows.Forms;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.Net3;
using Talnelio.DE2.Common;

using SPListTemplateType = Talnelio.Common.SPS2003Handler.SPListTemplateType;
using SPPermission = Talnelio.Common.SPS2003Handler.Security.SPPermission;
using SPRoleDefinition = Talnelio.Common.SPS2003Handler.Security.SPRoleDefinition;

namespace Talnelio.DE2.SPS2003
{
	public class SPS2003ImageLibrary : SPS2003BaseList
	{
		public SPS2003ImageLibrary(ListCreationParamsStruct parameters)
			: base(parameters)
		{

		}


		public override bool CanAcceptCopyOfItem(InfoItem item)
		{
			// A non-catalog library on a meeting site with MultipleDataList set refuses every
			// copy; in every other case the base list decides.
			return !(!IsCatalog && GetParentSite().IsMeetingSite && MultipleDataList) && base.CanAcceptCopyOfItem(item);
		}
	}
}
