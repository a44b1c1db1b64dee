/*
 * Reads from 2010 servers by reusing the 2007 reader and replacing only the contents manager it
 * builds, a choice that SPRemoteReader overrides in turn.
 */
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    class SPS2010Reader:SPS2007Reader
    {
        public SPS2010Reader(SPS2010InfoStore store)
            : base(store)
        {

        }
        /// <summary>
        /// Uses the 2010 contents manager with the trusted-domain AD entities.
        /// </summary>
        protected override ISPSContentsManager CreateContentsManager(SPS2003NetworkConfiguration networkConfiguration)
        {
            // The explicit cast throws if the trusted-domain entities are of another type, while a
            // null collection passes through unchanged.
            return new SPS2010ContentsManager(networkConfiguration, (ADSecurityEntityCollection)_trustedDomainAdEntities);
        }
    }
}
