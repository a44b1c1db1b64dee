namespace Talnelio.Common.EcmConfluenceExporter
{
    /// <summary>
    /// Values are fixed numbers, so they can be stored or compared as integers without changing
    /// meaning.
    /// </summary>
    public enum LibraryType
    {
        WikiPageLibrary = 0,
        ModernPageLibrary = 1,
        EnterpriseWikiLibrary = 2,
        // The names the exporter's code uses for the wiki page library.
        WikiLibrary = WikiPageLibrary,
        TeamPageLibrary = WikiPageLibrary
    }
}
