using System.IO;
using HtmlAgilityPack;

namespace Talnelio.Common.Sgml
{
    /// <summary>
    /// Turns HTML (as FrontPage Server Extensions and SharePoint pages return it) into well-formed
    /// XHTML, so that it can be loaded into an XmlDocument.
    /// </summary>
    public static class Html2XHtml
    {
        public static string Convert(string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;
            var doc = new HtmlDocument { OptionOutputAsXml = true, OptionWriteEmptyNodes = true };
            doc.LoadHtml(html);
            using (var writer = new StringWriter())
            {
                doc.Save(writer);
                return writer.ToString();
            }
        }
    }
}
