using System.Collections.Generic;

using Talnelio.Common.SPS2003Handler.Security;

namespace Talnelio.Common.SPS2003Handler
{
  /// <summary>
  /// Implemented by sites and lists, so ACL and inheritance calls can accept either one.
  /// </summary>
  public interface ISPSecurityElement
  {
    /// <summary>
    /// List of general permissions: Site Content, Permissions, Settings, Site Features.
    /// Contains SiteView, etc. one may view the permissions for a location.
    /// </summary>
    Talnelio.Common.SPS2003Handler.Security.SPPermissionCollection Permissions
    {
      get;
      set;
    }
  }
}
