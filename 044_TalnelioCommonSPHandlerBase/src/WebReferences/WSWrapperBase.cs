namespace Talnelio.Common.SPWebServicesHelper.WSWrappers
{
    /// <summary>
    /// Common base of the web-service wrappers.
    /// </summary>
    public abstract class WSWrapperBase
    {
    }
}
