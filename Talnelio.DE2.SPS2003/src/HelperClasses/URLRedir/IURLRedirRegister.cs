/*
 * Declares one internal operation that registers a source item with its target item at a
 * redirector service, working through a contents manager. It returns a success flag.
 */
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;


namespace Talnelio.DE2.SPS2003.HelperClasses.URLRedir
{
    internal interface IURLRedirRegister
    {
        bool RegisterToRedirectorService(Talnelio.Common.SPS2003Handler.ISPSContentsManager contentManager, Talnelio.DE2.BusinessLogic.InfoItem sourceItem, Talnelio.DE2.BusinessLogic.InfoItem targetItem);
    }
}
