/*
 * Builds an exporter options object from an XML node. GetCustomOptions reads each setting by name
 * through typed helpers. Each helper checks for an attribute of that name on the node, then for a
 * child element of that name, and uses a default when neither is found or the text won't parse.
 * Booleans mostly default to true, database and web strings to empty, the web port to 2099,
 * authentication to SQL and both link-file types to ASPX. The helpers keep no state.
 */
using System.Collections.Generic;
using System.Xml;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmLiveLinkExporter
{
  public class CustomOptionsParser : ICustomOptionsParser
  {
    #region ICustomOptionsParser Members

    /// <summary>
    /// Builds a new CustomOptions on every call, so a node with none of these names gives an object
    /// made only of defaults. It is returned as object, so callers cast it to CustomOptions.
    /// </summary>
    public object GetCustomOptions(XmlNode node)
    {
      return new CustomOptions()
               {
                 DBAuthenticationType = GetAuthenticationTypeValue(node, "DBAuthenticationType", AuthenticationType.SQL),
                 DBDatabaseName = GetStringValue(node, "DBDatabaseName", string.Empty),
                 DBPassword = GetStringValue(node, "DBPassword", string.Empty),
                 DBProvider = GetStringValue(node, "DBProvider", string.Empty),
                 DBSchema = GetStringValue(node, "DBSchema", string.Empty),
                 DBServerInstance = GetStringValue(node, "DBServerInstance", string.Empty),
                 DBUsername = GetStringValue(node, "DBUsername", string.Empty),

                 ExportAdditionalNodeAttributes = GetBoolValue(node, "ExportAdditionalNodeAttributes", true),
                 ExportAliases = GetBoolValue(node, "ExportAliases", true),
                 ExportAttachments = GetBoolValue(node, "ExportAttachments", true),
                 ExportMultiValueAsText = GetBoolValue(node, "ExportMultiValueAsText", true),
                 ExportCategories = GetBoolValue(node, "ExportCategories", true),
                 ExportRMAttributes = GetBoolValue(node, "ExportRMAttributes", false),
                 ExportChannels = GetBoolValue(node, "ExportChannels", true),
                 ExportCompoundDocs = GetBoolValue(node, "ExportCompoundDocs", true),
                 ExportDiscussions = GetBoolValue(node, "ExportDiscussions", true),
                 ExportDocuments = GetBoolValue(node, "ExportDocuments", true),
                 ExportLinksAndAliasesAsFiles = GetBoolValue(node, "ExportLinksAndAliasesAsFiles", true),
                 ExportGeneration = GetBoolValue(node, "ExportGeneration", true),
                 ExportGenerationAsFiles = GetBoolValue(node, "ExportGenerationAsFiles", true),
                 GenerationAsFilesType = GetLinksTypeValue(node, "GenerationAsFilesType"),
                 ExportPersonalWorkspaces = GetBoolValue(node, "ExportPersonalWorkspaces", true),
                 ExportBusinessWorkspaces = GetBoolValue(node, "ExportBusinessWorkspaces", true),
                 ExportRelatedBusinessWorkspaces = GetBoolValue(node, "ExportRelatedBusinessWorkspaces", true),
                 ExportEmailVolume = GetBoolValue(node, "ExportEmailVolume", false),
                 ExportProjects = GetBoolValue(node, "ExportProjects", true),
                 ExportSecurity = GetBoolValue(node, "ExportSecurity", true),
                 ExportTasks = GetBoolValue(node, "ExportTasks", true),
                 ExportTextDocuments = GetBoolValue(node, "ExportTextDocuments", true),
                 ExportURLs = GetBoolValue(node, "ExportURLs", true),
                 ExportCompoundEmails = GetBoolValue(node, "ExportCompoundEmails", true),
                 ExportVersions = GetBoolValue(node, "ExportVersions", true),
                 HTTPPassword = GetStringValue(node, "HTTPPassword", string.Empty),
                 HTTPUsername = GetStringValue(node, "HTTPUsername", string.Empty),
                 UseDbToExportDocument = GetBoolValue(node, "UseDbToExportDocument", false),
                 LinksAsFilesType = GetLinksTypeValue(node, "LinksAsFilesType"),
                 UseHTTPTunneling = GetBoolValue(node, "UseHTTPTunneling", true),
                 UseProxy = GetBoolValue(node, "UseProxy", true),
                 WebFullCGIUrl = GetStringValue(node, "WebFullCGIUrl", string.Empty),
                 WebPassword = GetStringValue(node, "WebPassword", string.Empty),
                 WebPort = GetIntValue(node, "WebPort", 2099),
                 WebServer = GetStringValue(node, "WebServer", string.Empty),
                 WebUsername = GetStringValue(node, "WebUsername", string.Empty),
                 RememberPassword = GetBoolValue(node, "RememberPassword", false),
                 MergeAttributesSetValue = GetBoolValue(node, "MergeAttributesSetValue", false),
                 ExportAuditTrail = GetBoolValue(node, "ExportAuditTrail", true),
                 ExportBinders = GetBoolValue(node, "ExportBinders", true),
                 AdditionalRootFolders = GetAdditionalRootFolders(node),
                 ExportRenditions = GetBoolValue(node, "ExportRenditions", true),
                 ExternalSharedNetworkStorage = GetStringValue(node, "ExternalSharedNetworkStorage", string.Empty)
               };
    }

    /// <summary>
    /// Collects the text of every string element under an AdditionalRootFolders child, in document
    /// order. This setting has no attribute form, and a node without that child gives an empty
    /// list.
    /// </summary>
    private List<string> GetAdditionalRootFolders(XmlNode node)
    {
      List<string> folders = new List<string>();
      foreach (XmlNode n in node.SelectNodes("AdditionalRootFolders/string"))
      {
        folders.Add(n.InnerText);
      }
      return folders;
    }

    /// <summary>
    /// An attribute wins even when its value is empty, so an attribute set to "" returns "" and the
    /// child element is not read. The int and bool readers treat an empty attribute differently.
    /// </summary>
    private string GetStringValue(XmlNode node, string name, string defaultVal)
    {
      XmlAttribute attribute = node.Attributes[name];
      if (attribute != null)
      {
        return attribute.Value;
      }

      XmlNode deeperNode = node.SelectSingleNode(name);
      if (deeperNode != null)
      {
        return deeperNode.InnerText;
      }

      return defaultVal;
    }

    /// <summary>
    /// An empty attribute counts as absent, so the child element is tried next. A non-empty
    /// attribute that isn't an integer returns the default at once and the child is not read. For
    /// example, WebPort="abc" with a child &lt;WebPort&gt;80&lt;/WebPort&gt; gives 2099, while
    /// WebPort="" with the same child gives 80.
    /// </summary>
    private int GetIntValue(XmlNode node, string name, int defaultVal)
    {
      int val;

      XmlAttribute attribute = node.Attributes[name];
      if (attribute != null)
      {
        string valString = attribute.Value;
        if (!string.IsNullOrEmpty(valString))
        {
          if (int.TryParse(valString, out val))
          {
            return val;
          }
          return defaultVal;
        }
      }

      XmlNode deeperNode = node.SelectSingleNode(name);
      if (deeperNode != null)
      {
        if (int.TryParse(deeperNode.InnerText, out val))
        {
          return val;
        }
        return defaultVal;
      }

      return defaultVal;
    }

    /// <summary>
    /// Uses the same lookup order as GetIntValue. bool.TryParse accepts only true or false in any
    /// case, so values such as 1, yes or on fall back to the default.
    /// </summary>
    private bool GetBoolValue(XmlNode node, string name, bool defaultVal)
    {
      bool b;

      XmlAttribute attribute = node.Attributes[name];
      if (attribute != null)
      {
        string valString = attribute.Value;
        if (!string.IsNullOrEmpty(valString))
        {
          if (bool.TryParse(valString, out b))
          {
            return b;
          }
          return defaultVal;
        }
      }

      XmlNode deeperNode = node.SelectSingleNode(name);
      if (deeperNode != null)
      {
        if (bool.TryParse(deeperNode.InnerText, out b))
        {
          return b;
        }
        return defaultVal;
      }

      return defaultVal;
    }

    /// <summary>
    /// Both sources are upper-cased and mapped by GetLinkTypeEnum, so "html" and "Html" both give
    /// HTML. Any other text gives ASPX, and so does a node with neither source. An attribute, even
    /// an empty one, stops the child element from being read.
    /// </summary>
    private LinksType GetLinksTypeValue(XmlNode node, string name)
    {
      XmlAttribute attribute = node.Attributes[name];
      if (attribute != null)
      {
        return GetLinkTypeEnum(attribute.Value.ToUpper());
      }

      XmlNode deeperNode = node.SelectSingleNode(name);
      if (deeperNode != null)
      {
        return GetLinkTypeEnum(deeperNode.InnerText.ToUpper());
      }

      return LinksType.ASPX;
    }

    /// <summary>
    /// Only ASPX and HTML are recognised, and every other string maps to ASPX, so a misspelt
    /// setting never throws. The value is upper-cased again here, so callers need not do it.
    /// </summary>
    private LinksType GetLinkTypeEnum(string type)
    {
      switch (type.ToUpper())
      {
        case "ASPX":
          return LinksType.ASPX;
        case "HTML":
          return LinksType.HTML;
        default:
          return LinksType.ASPX;
      }
    }

    /// <summary>
    /// Enum.Parse ignores case, so sql and Sql both match. An empty attribute falls through to the
    /// child element. A non-empty attribute that fails to parse returns the default without reading
    /// the child. Any parse exception is caught and turned into the default.
    /// </summary>
    private AuthenticationType GetAuthenticationTypeValue(XmlNode node, string name, AuthenticationType defaultVal)
    {
      XmlAttribute attribute = node.Attributes[name];
      if (attribute != null)
      {
        string val = attribute.Value;
        if (!string.IsNullOrEmpty(val))
        {
          try
          {
            return (AuthenticationType)System.Enum.Parse(typeof(AuthenticationType), val, true);
          }
          catch
          {
            return defaultVal;
          }
        }
      }

      XmlNode deeperNode = node.SelectSingleNode(name);
      if (deeperNode != null)
      {
        try
        {
          return (AuthenticationType)System.Enum.Parse(typeof(AuthenticationType), deeperNode.InnerText, true);
        }
        catch
        {
          return defaultVal;
        }
      }

      return defaultVal;
    }
    #endregion
  }
}
