/*
 * Pairs a title with a kind, either wiki page or blog; both are set only through the constructor
 * and cannot be changed from outside the class.
 */
namespace Talnelio.Common.EcmConfluenceExporter
{
    public class ConfluencePageItem
    {
        public ConfluencePageItem(string title, PageItemType pageItemType)
        {
            Title = title;
            ItemType = pageItemType;
        }

        public PageItemType ItemType { get; private set; }

        public string Title { get; private set; }

        public enum PageItemType
        {
            WikiPage,
            Blog
        }
    }
}
