namespace Talnelio.Common.SPWebServicesHelper.WSWrappers
{
    /// <summary>
    /// Common base of the web-service wrappers.
    /// </summary>
    public abstract class WSWrapperBase
    {
        /// <summary>
        /// The address of a web's service: the url as it is when it names the .asmx, else the web's
        /// _vti_bin/&lt;service&gt;.asmx (the managers pass the site's url to some wrappers, the
        /// service's to others).
        /// </summary>
        public static string ServiceUrl(string url, string service)
        {
            if (url == null || url.EndsWith(".asmx", System.StringComparison.OrdinalIgnoreCase))
                return url;
            return url.TrimEnd('/') + "/_vti_bin/" + service + ".asmx";
        }
    }
}
