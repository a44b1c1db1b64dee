/*
 * Declares internal redirect unregistration. GetAllAssociatedUrlsOfItem returns RegisterUrlRequest
 * entries for a source item, and UnRegisterFromRedirectorService takes a list of that same type
 * and returns a success flag.
 */
using System.Collections.Generic;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;
using Talnelio.Common.SPS2007LinkResolverService;


namespace Talnelio.DE2.SPS2003.HelperClasses.URLRedir
{
    internal interface IURLRedirUnRegister
    {
        bool UnRegisterFromRedirectorService(Talnelio.Common.SPS2003Handler.ISPSContentsManager contentManager, Talnelio.DE2.BusinessLogic.InfoItem sourceItem, List<RegisterUrlRequest> itemUrls);
        List<RegisterUrlRequest> GetAllAssociatedUrlsOfItem(Talnelio.DE2.BusinessLogic.InfoItem sourceItem);
    }
}
