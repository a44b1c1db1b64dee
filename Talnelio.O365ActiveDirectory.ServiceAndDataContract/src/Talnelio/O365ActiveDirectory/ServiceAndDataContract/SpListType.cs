namespace Talnelio.O365ActiveDirectory.ServiceAndDataContract
{
    public enum SpListType
    {
        Unknown,
        GenericList,
        DocumentLibrary,
        Survey,
        Links,
        Announcements,
        Events,
        DiscussionBoard,
        PictureLibrary,
        DataSources,
        GenericLibrary
    }
}
