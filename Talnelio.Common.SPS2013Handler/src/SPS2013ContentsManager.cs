/*
 * Provides a contents manager that inherits all its behaviour from SPS2010ContentsManager and
 * overrides nothing.
 */
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2013Handler
{
    class SPS2013ContentsManager : SPS2010ContentsManager
    {
        /// <summary>
        /// Passes both arguments unchanged to the base constructor and sets no state of its own.
        /// </summary>
        public SPS2013ContentsManager(SPS2003NetworkConfiguration netConfig, ADSecurityEntityCollection globalADUserList) : base(netConfig, globalADUserList)
        {

        }


    }
}
