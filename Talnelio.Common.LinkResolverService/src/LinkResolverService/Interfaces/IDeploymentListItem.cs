/*
 * Read-only view of one deployed item: its source and target URLs, target parent GUID and URL, and
 * target item identifiers, name and property value. CreatedDate is text, not a DateTime.
 */
namespace Talnelio.Common.LinkResolverService.Interfaces
{
    public interface IDeploymentListItem
    {
        string CreatedDate { get;  }

        string EcmType { get;  }

        bool IsLeafItem { get;  }

        string SourceUrl { get;  }

        string TargetItemID { get;  }

        string TargetItemName { get;  }

        string TargetItemPropertyValue { get;}

        string TargetItemUniqueID { get; }

        string TargetParentGuid { get; }

        string TargetParentUrl { get;}

        string TargetUrl { get; }
    }
}
