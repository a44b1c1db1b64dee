namespace Talnelio.Common.EcmGoogleExporter.CustomOptions {
    /// <summary>
    /// Implicit values starting at 0; inserting a member shifts every later one.
    /// </summary>
    public enum DrawingsFormat {
        JPEG, // 	.jpg	image/jpeg
        PNG, // 	.png	image/png
        PDF, // 	.pdf	application/pdf	PDF
        SVG, //      .svg	image/svg+xml	VML
    }
}
