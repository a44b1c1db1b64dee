using System.Collections.Generic;

namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// Field names and values the SharePoint Online contents manager reads and writes.
    /// </summary>
    internal static class SP2013Constants
    {
        /// <summary>Prefix of the cache key under which a server's FrontPage Server Extensions details are kept.</summary>
        public const string CacheKeyFrontPageInfo = "FrontPageInfo_";
        /// <summary>Internal name of the item's file-system object type (file or folder).</summary>
        public const string FSObjTypePropName = "FSObjType";
        /// <summary>Internal name of the document's size field.</summary>
        public const string FileSizePropName = "File_x0020_Size";
        /// <summary>Group of the content types the Deployer creates (the same value 062's Constants holds).</summary>
        public const string DeployerCreatedContentTypeGroup = "Deployer Content Types";
        /// <summary>Group of the site columns the Deployer creates (the same value 062's Constants holds).</summary>
        public const string DeployerCreatedCTFieldGroup = "Deployer Columns";
        /// <summary>Separates a lookup id from its value, as in "3;#Draft".</summary>
        public const string PropertyIDValueSeparator = ";#";
        /// <summary>Extensions of the Office documents whose enterprise keywords SharePoint fills in itself.</summary>
        public static readonly IList<string> MicrosoftOfficeFileExtensions = new[]
        {
            ".doc", ".docx", ".docm", ".dot", ".dotx", ".dotm",
            ".xls", ".xlsx", ".xlsm", ".xlsb", ".xlt", ".xltx", ".xltm",
            ".ppt", ".pptx", ".pptm", ".pot", ".potx", ".potm", ".pps", ".ppsx", ".ppsm",
            ".vsd", ".vsdx", ".one", ".pub", ".mpp"
        };
    }
}
