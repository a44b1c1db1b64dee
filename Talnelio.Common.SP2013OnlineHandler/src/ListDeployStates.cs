using System;

namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// The steps of a list's deployment already done, kept as bits of ErrorInfo.ErrorCode so that
    /// a retried list skips them.
    /// </summary>
    [Flags]
    public enum ListDeployStates
    {
        None = 0,
        CreatedListInSharePoint = 1,
        UpdateListProperties = 2,
        UpdateProperties = 4
    }
}
