// Stand-in for SharePoint Online's credentials: keeps the user name and password given; the
// stand-in tenant signs nobody in, so they are only handed to whoever asks for them.
using System;
using System.Net;
using System.Security;

namespace Microsoft.SharePoint.Client
{
    public class SharePointOnlineCredentials : ICredentials
    {
        public SharePointOnlineCredentials(string username, SecureString password)
        {
            if (string.IsNullOrEmpty(username)) throw new ArgumentNullException("username");
            if (password == null) throw new ArgumentNullException("password");
            UserName = username;
            Password = password;
        }

        public string UserName { get; private set; }

        internal SecureString Password { get; private set; }

        public NetworkCredential GetCredential(Uri uri, string authType)
        {
            return new NetworkCredential(UserName, Password);
        }
    }
}
