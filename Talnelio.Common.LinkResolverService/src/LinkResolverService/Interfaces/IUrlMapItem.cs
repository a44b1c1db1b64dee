/*
 * Read-only view of one URL map entry, keyed by ECM type and source item ID and pointing at a
 * target URL and parent. Column1 through Column8 and ExtraData are free string slots.
 */
namespace Talnelio.Common.LinkResolverService.Interfaces
{
    public interface IUrlMapItem
    {
        string Column1 { get; }

        string Column2 { get; }

        string Column3 { get; }

        string Column4 { get; }

        string Column5 { get; }

        string Column6 { get; }

        string Column7 { get; }

        string Column8 { get; }

        string EcmType { get; }

        string ExtraData { get; }

        bool IsLeafItem { get; }

        string SourceItemId { get; }

        string TargetParentId { get; }

        string TargetUrl { get; }
    }
}
