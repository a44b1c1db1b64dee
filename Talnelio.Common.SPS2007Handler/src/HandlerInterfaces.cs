using System;
using Microsoft.SharePoint;
using System.Web.UI.WebControls.WebParts;

namespace Talnelio.Common
{
    /// <summary>
    /// Connectivity check the Deployer runs through the remote service to reach the link
    /// redirector service.
    /// </summary>
    public interface IRedirectorServiceProxy
    {
        bool TestConnectivity();
    }

    /// <summary>
    /// What CommitFieldChanges does with a field.
    /// </summary>
    public enum CommitType
    {
        Add,
        Update,
        Delete
    }
}

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// The page a web part is being fixed on.
    /// </summary>
    public interface IContext
    {
        SPWeb Web { get; }

        SPFile Page { get; }
    }
}

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    /// <summary>
    /// A web-part fixer as registered by name in the IoC container.
    /// </summary>
    public interface IFullWebPartFixer
    {
        void FixWebPart(Talnelio.Common.SPS2003Handler.IContext context, Talnelio.Common.SPS2003Handler.TzSPWebPart sourceWebPart, WebPart targetWebPart);

        void PostFixWebPartProperties(Talnelio.Common.SPS2003Handler.IContext context, Talnelio.Common.SPS2003Handler.TzSPWebPart srcWebPart, WebPart targetWebPart);

        bool RequiresHttpContext { get; }

        bool RequiresBrowserInformation { get; }
    }

    /// <summary>
    /// Base of the generators that lay out migrated web parts on a page.
    /// </summary>
    public abstract class LayoutGeneratorBase
    {
    }
}
