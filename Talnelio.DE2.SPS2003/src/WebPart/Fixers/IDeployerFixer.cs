/*
 * Declares a fixer for one web part property entry, given source and target items, reporting how
 * fully it fixed it.
 */
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using System.Collections.Generic;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;


namespace Talnelio.DE2.SPS2003.WebPart.Fixers
{
    public enum DeployerFixerResult
    {
        NotFixed,
        PartiallyFix,
        FullyFixed,
    }

    public interface IDeployerFixer
    {
        /// <summary>
        /// Since suggestion is an out parameter, each implementation must assign it before
        /// returning, even for NotFixed.
        /// </summary>
        DeployerFixerResult FixWebPart(PropertyEntry propToFix, TzSPWebPart webPart,
            InfoItem sourceItem, InfoItem targetItem, out Dictionary<string, string> suggestion);
    }
}
