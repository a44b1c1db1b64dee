namespace Talnelio.Common.EcmGoogleExporter.CustomOptions {
    /// <summary>
    /// Implicit values from 0 follow declaration order, so append new formats at the end.
    /// </summary>
    public enum PresentationsFormat {
        PDF, // 	.pdf	application/pdf
        PPT, // 	.ppt	application/vnd.ms-powerpoint
        Txt, // 	.txt	text/plain
    }
}
