using System;

// ISPRemoteContentsManager: 048 (Talnelio.Common.SPRemoteHandler) holds it.

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// Contents manager of a SharePoint 2010 or later target; callers use it through the 2007 members.
    /// </summary>
    public interface ISPS2010ContentsManager : ISPS2007ContentsManager, IDisposable
    {
    }
}
