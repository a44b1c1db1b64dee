namespace Talnelio.Common.SFResources
{
    /// <summary>
    /// Messages of the service-client configuration helpers.
    /// </summary>
    internal static class Text
    {
        internal static string WCFHelper_ApplicationException_NoServiceModelSection { get { return "The configuration has no system.serviceModel section."; } }
        internal static string WCFHelper_ApplicationException_NoClientSection { get { return "The configuration has no system.serviceModel/client section."; } }
        internal static string WCFHelper_ApplicationException_ConfigurationErrorsException { get { return "The service configuration could not be read: "; } }
        internal static string WCFHelper_ApplicationException_NoConfiguration { get { return "No configuration file was found for "; } }
    }
}
