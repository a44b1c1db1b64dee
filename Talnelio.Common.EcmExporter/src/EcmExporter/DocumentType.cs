namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// The kind of ECM item a document came from.
    /// </summary>
    public enum DocumentType
    {
        MailItem,
        Latest
    }

    /// <summary>
    /// Sort direction of a view; Unknown keeps it out of the export.
    /// </summary>
    public enum EcmSortOrder
    {
        Unknown,
        Ascending,
        Descending
    }

    /// <summary>
    /// Size and count totals of an analysed folder tree.
    /// </summary>
    public interface IAnalysisReport
    {
        long SizeWithVersion { get; set; }
        int FolderCount { get; set; }
        double ItemCountWithVersion { get; set; }
        long SizeWithOutVersion { get; set; }
        double ItemCountWithoutVersion { get; set; }
        double DataItemCount { get; set; }
    }
}
