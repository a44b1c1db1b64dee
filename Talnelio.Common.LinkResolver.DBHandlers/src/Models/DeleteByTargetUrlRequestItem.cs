/*
 * Holds one delete-by-target request. Both URLs go through DBHandlerUtils.UrlDecode and are
 * lower-cased once, at construction, so every later comparison can expect lowercase text. IsLeaf
 * defaults to false.
 */
namespace Talnelio.Common.LinkResolver.DBHandlers.Models
{
    public class DeleteByTargetUrlRequestItem
    {
        public string TargetUrl { get; }

        public string TargetParentUrl { get;  }

        public bool IsLeaf { get; }

        public DeleteByTargetUrlRequestItem(string targetUrl, string targetParentUrl, bool isLeaf = false)
        {
            TargetUrl = DBHandlerUtils.UrlDecode(targetUrl).ToLower();
            TargetParentUrl = DBHandlerUtils.UrlDecode(targetParentUrl).ToLower();
            IsLeaf = isLeaf;
        }
    }
}
