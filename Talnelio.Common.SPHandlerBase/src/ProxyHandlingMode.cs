namespace Talnelio.Common.SPHandlerBase
{   
    /// <summary>
    /// Proxy Handling Mode
    /// </summary>
    public enum ProxyHandlingMode
    {
        /// <summary>
        /// Global defers to the shared proxy setting, Specific uses this setting's own proxy, and
        /// Ignore connects without any proxy.
        /// </summary>
        Global, // Use Global Setting
        Specific, // based on this setting
        Ignore, // don't use proxy at all
        UseProxy, // current mode: calls go through the configured proxy
        CopyOfOriginal // current mode: follow the configured mode
    }

}
