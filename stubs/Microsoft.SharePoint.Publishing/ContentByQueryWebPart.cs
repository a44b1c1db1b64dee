// Stand-in for SharePoint Server's Content Query web part (Microsoft.SharePoint.Publishing.WebControls):
// the list it queries, by id, web and name.
namespace Microsoft.SharePoint.Publishing.WebControls
{
    public class ContentByQueryWebPart : Microsoft.SharePoint.WebPartPages.DataFormWebPart
    {
        public string ListGuid { get; set; }
        public string WebUrl { get; set; }
        public string ListName { get; set; }
    }
}
