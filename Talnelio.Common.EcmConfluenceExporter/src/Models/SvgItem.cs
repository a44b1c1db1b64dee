/*
 * Data holder implementing ISvgItem that carries one page's content and the details that identify
 * it, with no behaviour beyond storing values.
 */
namespace Talnelio.Common.EcmConfluenceExporter.Models
{
    public class SvgItem : ISvgItem
    {
        public string SpaceKey { get; set; }
        public string PageName { get; set; }
        public string Html { get; set; }
        public bool IsBlogPage { get; set; }
        public string FileName { get; set; }
        public string URL { get; set; }
        public long PageId { get; set; }
        public SvgItem() { }
        /// <summary>
        /// Assigns each argument to its matching property; the parameterless constructor instead
        /// leaves the strings null, IsBlogPage false and PageId zero.
        /// </summary>
        public SvgItem(string spaceKey, string pageName, string html, bool isBlogPage, string fileName, string uRL, long pageId)
        {
            SpaceKey = spaceKey;
            PageName = pageName;
            Html = html;
            IsBlogPage = isBlogPage;
            FileName = fileName;
            URL = uRL;
            PageId = pageId;
        }
    }
}
