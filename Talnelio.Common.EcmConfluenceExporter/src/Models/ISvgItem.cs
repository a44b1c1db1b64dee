namespace Talnelio.Common.EcmConfluenceExporter
{
    /// <summary>
    /// A drawing (SVG) found on a page, to be exported as a file beside the page.
    /// </summary>
    public interface ISvgItem
    {
        string SpaceKey { get; set; }
        string PageName { get; set; }
        string Html { get; set; }
        bool IsBlogPage { get; set; }
        string FileName { get; set; }
        string URL { get; set; }
        long PageId { get; set; }
    }
}
