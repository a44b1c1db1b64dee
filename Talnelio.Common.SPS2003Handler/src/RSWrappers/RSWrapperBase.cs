/*
 * Base class holding one static ProcessManager that every derived wrapper shares.
 */
namespace Talnelio.Common.SPS2003Handler.RSWrappers
{
    public class RSWrapperBase
    {
        #region SPS2007Handler

        protected static ProcessManager _processForRemoteService;

        #endregion
    }
}
