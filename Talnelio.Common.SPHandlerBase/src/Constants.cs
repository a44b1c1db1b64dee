/*
 * Holds a shared name for the library's log output.
 */
namespace Talnelio.Common.SPHandlerBase
{
    /// <summary>
    /// Handler Constants
    /// </summary>
    public static class Constants
    {
        #region Internal Constants

        /// <summary>
        /// Second argument of each Log.WriteLine call in SPS2007WebPartWsWrapper.
        /// </summary>
        internal const string MANAGERLOG = "SPHandlerBase";

        #endregion
        
    }
}
