/*
 * Picks a resolver class from a store type string. Confluence, DocuShare and ContentServer need an
 * exact match. Any string containing the SharePoint enum name gets a SharePoint resolver, which
 * keeps the full string as its type. Anything else gets the base resolver. A null ecmType fails
 * the equality tests and then throws a NullReferenceException at the Contains call.
 */
namespace Talnelio.Common.LinkResolver
{
    public class LinkResolverFactory
    {
        public static ILinkResolver GetLinkResolver(string ecmType)
        {
            ILinkResolver resolver = null;
            if (ecmType == LinkResolverSupportedInfoStoreType.Confluence.ToString())
            {
                resolver = new ConfluenceLinkResolver();
            }
            else if (ecmType == LinkResolverSupportedInfoStoreType.DocuShare.ToString())
            {
                resolver = new DocuShareLinkResolver();
            }
            else if (ecmType == LinkResolverSupportedInfoStoreType.ContentServer.ToString())
            {
                resolver = new ContentServerLinkResolver();
            }
            else if (ecmType.Contains(LinkResolverSupportedInfoStoreType.MicrosoftSharePoint.ToString()))
            {
                resolver = new SharePointLinkResolver(ecmType);
            }
            else
            {
                resolver = new LinkResolverBase(ecmType);
            }
            return resolver;
        }
    }
}
