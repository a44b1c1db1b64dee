namespace Talnelio.Common.EcmHPEContentExporter
{
    /// <summary>
    /// Kinds of nodes the exporter lists. The order follows the icons added in InitImageList
    /// (GetImageListIconIndex casts the value to the icon index): server, folder, the location
    /// kinds, root documents; documents last.
    /// </summary>
    public enum ItemType
    {
        Server,
        Folder,
        Location,
        Organization,
        Group,
        Position,
        Person,
        ProjectTeam,
        Committee,
        Venue,
        WorkGroup,
        StorageProvider,
        RootDocumentsFolder,
        Document
    }

    /// <summary>
    /// Record kinds offered as the choices of the Record Type property.
    /// </summary>
    public enum RecordType
    {
        Folder,
        Document
    }
}
