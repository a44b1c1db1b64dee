// Stand-in for Excel Services' Excel Web Access web part (Microsoft.Office.Excel.WebUI): a web part
// that names the workbook it shows.
namespace Microsoft.Office.Excel.WebUI
{
    public class ExcelWebRenderer : Microsoft.SharePoint.WebPartPages.WebPart
    {
        public string WorkbookUri { get; set; }
    }
}
