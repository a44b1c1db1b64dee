/*
 * Abstract node for a nested HTML link list: each holds a title and link, may take children, and
 * appends its markup to a shared StringBuilder.
 */
using System.Text;

namespace Talnelio.Common.EcmConfluenceExporter.Macro.PageTree
{
    public abstract class UrlBase
    {
        protected string Link;
        protected string Title;

        protected UrlBase(string title, string link)
        {
            Title = title;
            Link = link;
        }

        public abstract void Add(UrlBase c);

        public abstract void Display(StringBuilder builder);
    }
}
