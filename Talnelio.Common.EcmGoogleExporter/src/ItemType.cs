/*
 * Kinds of exported items, grouped by service; Server is zero and each later member counts upward
 * by one.
 */
namespace Talnelio.Common.EcmGoogleExporter {
    enum ItemType {
        Server = 0,
        GoogleDrive,
        GoogleDocumentFolder,
        Document, // Document/Spreadsheet/Presentation

        Contacts,
        Contact,

        Calendars,
        Calendar,
        Event,

        Albums,
        Album,
        Photo,

        Group,

        TaskLists,
        Tasks,
        TaskItem,

        User
    }
}
