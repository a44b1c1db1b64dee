namespace Talnelio.Common.Properties
{
    /// <summary>
    /// Strings of this assembly.
    /// </summary>
    internal static class Resources
    {
        internal const string RulesSet_LoadFromFile_NoFile = "The rules set file does not exist.";
    }
}
