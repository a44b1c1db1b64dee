namespace Talnelio.Common.EcmGoogleExporter.CustomOptions {
    /// <summary>
    /// Members carry no explicit values, so reordering them changes the stored numbers.
    /// </summary>
    public enum DocumentsFormat {
        ZippedHTML,
        OpenDocument, // .odt	application/vnd.oasis.opendocument.text
        PDF, // 	.pdf	application/pdf
        RTF, // 	.rtf	application/rtf
        Txt, // 	.txt	text/plain
        DOC,// 	.doc	application/msword	Microsoft Word
    }
}
