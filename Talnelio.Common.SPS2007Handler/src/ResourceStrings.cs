// The handler's named log texts (ResourceStrings.resx) and the obfuscator's hidden-string helpers
// (ResourceStrings.GetString, ResourceStrings.wd). The hidden strings are not decoded here: a call
// with a number returns that number as text.
internal static class ResourceStrings
{
    private static System.Resources.ResourceManager _resourceManager;

    internal static System.Resources.ResourceManager ResourceManager
    {
        get
        {
            if (_resourceManager == null)
                _resourceManager = new System.Resources.ResourceManager("ResourceStrings", typeof(ResourceStrings).Assembly);
            return _resourceManager;
        }
    }

    internal static string GetString(int n)
    {
        return n.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    internal static string wd(int n)
    {
        return n.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
