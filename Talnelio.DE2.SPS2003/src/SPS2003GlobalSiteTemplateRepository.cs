/*
 * Holds SPS2003 global site templates as its only children; it has no URL, name or deploy source
 * and leaves the initializing state as soon as it is built.
 */
using System;
using System.Security.AccessControl;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.BusinessLogic;




namespace Talnelio.DE2.SPS2003
{
    public class SPS2003GlobalSiteTemplateRepository : CompositeInfoItem
    {

        public SPS2003GlobalSiteTemplateRepository(InfoStore infoStore, CompositeInfoItem parent):base(infoStore,parent,null,null,null)
        {
            Initializing = false;
        }


        protected override bool IsValidChildItemTypes(Type type)
		{
			return type == typeof(SPS2003GlobalSiteTemplate);
		}
    }
}
