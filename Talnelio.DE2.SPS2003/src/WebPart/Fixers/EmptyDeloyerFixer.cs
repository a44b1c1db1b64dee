/*
 * A fixer that never repairs anything: it leaves the suggestion null and reports NotFixed for
 * every input.
 */
namespace Talnelio.DE2.SPS2003.WebPart.Fixers {
    using System.Collections.Generic;
    using Talnelio.Common.SPS2003Handler;
    using Talnelio.Common.SPS2007Handler;
    using Talnelio.DE2.BusinessLogic;

    public class EmptyDeloyerFixer : IDeployerFixer {

        public DeployerFixerResult FixWebPart(PropertyEntry propToFix, TzSPWebPart webPart, InfoItem sourceItem, InfoItem targetItem, out Dictionary<string, string> suggestion) {
            // The out parameter must be assigned, and null signals that no suggestion exists.
            suggestion = null;
            return DeployerFixerResult.NotFixed;
        }

    }
}
