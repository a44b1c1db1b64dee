using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// Values the handler's data classes and the Deployer share.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Id given to a site or list the remote deployer could not read; the same value the
        /// SharePoint-side handler writes.
        /// </summary>
        public static readonly Guid BadItemId = Talnelio.Common.SPS2007Handler.Constants.BadItemId;

        /// <summary>
        /// The wiki home page web feature; the same value the SharePoint-side handler activates.
        /// </summary>
        public static readonly Guid WikiPageHomePageFeatureId = Talnelio.Common.SPS2007Handler.Constants.WikiPageHomePageFeatureId;

        /// <summary>
        /// Id of the pseudo list that holds an area's listings.
        /// </summary>
        public static readonly Guid AreaListingTypeId = new Guid("7F2A1C3E-4B5D-4E6F-8A9B-0C1D2E3F4A5B");

        /// <summary>
        /// Urls (and template names) of lists the handler never reads; none is known from the files.
        /// </summary>
        public static readonly string[] ListsWeIgnore = new string[0];

        /// <summary>
        /// Site templates a SharePoint 2013 or Online target knows by these names; its other custom
        /// templates are named by their feature ("{feature id}#name").
        /// </summary>
        public static readonly string[] defaultSP13TemplateName = { "STS#0", "STS#1", "BLOG#0", "BDR#0", "SRCHCENTERLITE#0", "visprus#0", "ENTERWIKI#0", "CMSPUBLISHING#0", "BLANKINTERNET#0", "BLANKINTERNET#2", "PROJECTSITE#0", "GROUP#0" };

        /// <summary>
        /// The Office 365 group site template, and its id (its ONET.XML does not give it).
        /// </summary>
        public const string GroupSiteTemplate = "GROUP#0";
        public const int GroupSiteTemplateID = 64;

        /// <summary>
        /// Name of the client endpoint configuration of the remote deployer service (net.tcp).
        /// </summary>
        public const string RemoteDeployerNetTcpBinding = "RemoteDeployerNetTcpBinding";

        /// <summary>
        /// A value that starts with a lookup id: "12;#text".
        /// </summary>
        public static readonly Regex ValueStartingWithIdRegex = new Regex(@"^\d+;#", RegexOptions.Compiled);

        /// <summary>
        /// Characters SharePoint refuses in group names (the list the common utilities hold).
        /// </summary>
        public static readonly char[] SPSGroupInvalidChars = Talnelio.Common.Utils.SPSGroupInvalidChars;

        /// <summary>
        /// Characters SharePoint refuses in site, list, library and area url names.
        /// </summary>
        public static readonly char[] SPSUrlNameInvalidChars = { '~', '"', '#', '%', '&', '*', ':', '<', '>', '?', '/', '\\', '{', '|', '}', '\t' };

        /// <summary>
        /// Url name characters refused by SharePoint 2016 and Online, which accept '#', '%' and '&amp;'.
        /// </summary>
        public static readonly char[] SPS2016UrlNameInvalidChars = { '~', '"', '*', ':', '<', '>', '?', '/', '\\', '{', '|', '}', '\t' };

        /// <summary>
        /// Characters SharePoint refuses in folder names.
        /// </summary>
        public static readonly char[] SPSFoldersInvalidChars = { '~', '"', '#', '%', '&', '*', ':', '<', '>', '?', '/', '\\', '{', '|', '}' };

        /// <summary>
        /// Folder name endings SharePoint keeps for the companion folders of saved web pages (lower case).
        /// </summary>
        public static readonly string[] SPSFoldersInvalidEndings =
        {
            "_files", "_file", "-dateien", "_fichiers", "_bestanden", "_archivos", "-filer", "_tiedostot",
            "_pliki", "_soubory", "_arquivos", "_dosyalar", "_datoteke", "_fitxers"
        };

        /// <summary>
        /// Protocols a hyperlink value may start with.
        /// </summary>
        public static readonly string[] SPSHyperLinkAllowedProtocols = { "http", "https", "ftp", "file", "mailto", "news" };

        /// <summary>
        /// Display names of the fields the duplicate check may name, each with the internal name the
        /// item's value is read under; any other name is used as it is.
        /// </summary>
        public static readonly Dictionary<string, string> propertyNameMapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Name", "FileLeafRef" },
            { "Created By", "Author" },
            { "Modified By", "Editor" }
        };
    }
}
