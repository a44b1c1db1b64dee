namespace Talnelio.Common.EcmGoogleExporter.CustomOptions {
    /// <summary>
    /// Values are explicit and not in declaration order; keep each number when reordering or
    /// adding.
    /// </summary>
    public enum SpreadsheetsFormat {
        XLS = 4, // .xls	application/vnd.ms-excel	Microsoft Excel
        OpenOffice = 3, // .ods 	application/x-vnd.oasis.opendocument.spreadsheet	OpenOffice Spreadsheet
        PDF = 2, // .pdf	application/pdf
        CSV = 5, // .csv	text/csv	First sheet only
        ZIP = 6, // .zip	application/zip	zipped HTML
    }
}
