/*
 * Holds the SharePoint destination of a migration: the web, root folder and list identifiers, plus
 * a ClientContext for calls against that web. One constructor builds the context from network
 * credentials by wrapping them as SharePoint Online credentials. The other constructor takes a
 * context that already exists. The URL properties derive URL-decoded strings from the stored Uris
 * on each read.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Talnelio.SPOMigrationPackage.Models;


namespace Talnelio.SPOMigrationPackage.Targets {
  public class SpTarget {
    public SpTarget(Uri webUri, string webId, Uri rootFolderUri, string rootFolderId, string listId,
                    NetworkCredential credentials) {
      WebUri = webUri;
      WebId = webId;
      ListId = listId;

      RootFolderUri = rootFolderUri;
      RootFolderId = rootFolderId;

      var userName = credentials.UserName;
      // A user name already containing the claims prefix "i:0#.w|" is kept as it is, and any other
      // name is formatted with Common.ModernAccountFormat together with the credential's domain.
      if (!userName.Contains("i:0#.w|"))
        userName = string.Format(Common.ModernAccountFormat, userName, credentials.Domain);

      // FullWebUrl reads WebUri, so WebUri has to be assigned before this line runs.
      Context =
        new ClientContext(FullWebUrl) {
          Credentials = new SharePointOnlineCredentials(userName, credentials.SecurePassword),
        };
    }

    public SpTarget(Uri webUri, string webId, Uri rootFolderUri, string rootFolderId, string listId,
                    ClientContext context) {
      WebUri = webUri;
      WebId = webId;
      ListId = listId;

      RootFolderUri = rootFolderUri;
      RootFolderId = rootFolderId;

      Context = context;
    }

    /// <summary>
    /// For example, the path "/sites/a%20b/" is trimmed to "/sites/a%20b" and decoded to "/sites/a
    /// b".
    /// </summary>
    public string WebUrl => HttpUtility.UrlDecode(WebUri.AbsolutePath.TrimEnd('/'));
    public string FullWebUrl => HttpUtility.UrlDecode(WebUri.AbsoluteUri);
    /// <summary>
    /// Unlike WebUrl, this property keeps any trailing slash.
    /// </summary>
    public string RootFolderUrl => HttpUtility.UrlDecode(RootFolderUri.AbsolutePath);

    public Uri WebUri { get; private set; }
    public string WebId { get; private set; }
    public Uri RootFolderUri { get; private set; }
    public string RootFolderId { get; private set; }
    public string ListId { get; private set; }

    /// <summary>
    /// Neither constructor sets this property or ColumnNameToFieldId, so both stay null until they
    /// are assigned.
    /// </summary>
    public DeploymentRoles SpoDeploymentRoles { get; set; }

    public ClientContext Context { get; private set; }

    public Dictionary<string, string> ColumnNameToFieldId { get; set; }
  }
}
