/*
 * Committer for SharePoint 2010 stores. It reuses the 2007 commit logic and only replaces the
 * contents manager with the 2010 one, built from the network configuration and the trusted-domain
 * AD entities.
 */
using System.Resources;
using System.Windows.Forms;

using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MetaData;

using ArrayList = System.Collections.ArrayList;
using HashEntry = System.Collections.DictionaryEntry;


namespace Talnelio.DE2.SPS2003
{
	public class SPS2010Committer : SPS2007Committer
	{
        public SPS2010Committer(SPS2010InfoStore infoStore)
            : base(infoStore)
        {
       
        }

        protected override ISPSContentsManager CreateContentsManager(SPS2003NetworkConfiguration networkConfiguration)
        {
            return new SPS2010ContentsManager(networkConfiguration, (ADSecurityEntityCollection)_trustedDomainAdEntities);
        }

    }
}
