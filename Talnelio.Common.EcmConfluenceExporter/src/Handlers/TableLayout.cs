/*
 * Holds the header, columns and footer that PageLayout turns into table rows; the header and
 * footer may be null.
 */
namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class TableLayout
    {
        public Header Header { get; set; }
        public Column[] Columns { get; set; }
        public Footer Footer { get; set; }
    }
}
