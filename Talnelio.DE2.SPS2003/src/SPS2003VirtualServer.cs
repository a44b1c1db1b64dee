using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// A SharePoint virtual server (web application): the root of a SharePoint store's tree. Its
    /// children are the root sites (areas and root WSS sites) read from it; it carries the server's
    /// upload limits (largest file, blocked extensions) that commands check before uploading.
    /// Building it registers it as a root of its store.
    /// </summary>
    public class SPS2003VirtualServer : CompositeInfoItem, IRootCompositeInfoItem
    {
        private Guid _guid;
        private string[] _blockedExtensions;

        /// <summary>
        /// A virtual server as the contents manager reports it.
        /// </summary>
        public SPS2003VirtualServer(SPS2003InfoStore infoStore, VirtualServer virtualServer)
            : this(virtualServer.Name, infoStore, virtualServer.Url, virtualServer.Id,
                   virtualServer.IncludedPaths, virtualServer.MaxFilePostSize)
        {
            AlternateUrls = virtualServer.AlternateUrls;
            SiteCount = virtualServer.SiteCount;
            Enabled = virtualServer.Enabled;
            UserName = virtualServer.LastConnectedUser;
            if (virtualServer.BlockedFileExtensions != null)
                _blockedExtensions = virtualServer.BlockedFileExtensions.Select(e => e.ToLower()).ToArray();
        }

        /// <summary>
        /// A virtual server as the project database holds it.
        /// </summary>
        public SPS2003VirtualServer(string name, SPS2003InfoStore infoStore, string url, Guid guid,
                                    IEnumerable<Prefix> includedPaths, long maxFileSize)
            : base(infoStore, null, url, name, infoStore.VirtualServerPropertySet)
        {
            _guid = guid;
            IncludedPaths = includedPaths == null ? new Prefix[0] : includedPaths.ToArray();
            MaxFileSize = maxFileSize;
        }

        protected override void CalcUrlByName()
        {
        }

        protected override void CalcNameByUrl()
        {
        }

        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        /// <summary>
        /// A server the handler could not read carries the bad-item id.
        /// </summary>
        public override bool IsBroken
        {
            get { return _guid == Constants.BadItemId; }
        }

        /// <summary>
        /// The host name of the server's url.
        /// </summary>
        public string ServerName
        {
            get { return WebUtils.GetHostNameFormFullPath(Url); }
        }

        /// <summary>
        /// The managed paths (prefixes) under which the server's site collections live.
        /// </summary>
        public Prefix[] IncludedPaths { get; private set; }

        /// <summary>
        /// The largest file the server accepts, in bytes.
        /// </summary>
        public long MaxFileSize { get; set; }

        /// <summary>
        /// File extensions (lower case, without the dot) the server refuses.
        /// </summary>
        public string[] BlockedExtensions
        {
            get { return _blockedExtensions; }
            set { _blockedExtensions = value; }
        }

        public string[] AlternateUrls { get; set; }

        public int SiteCount { get; set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// The account last connected to the server; new root sites get it as owner.
        /// </summary>
        public string UserName { get; set; }

        protected override bool IsValidChildItemTypes(Type type)
        {
            return typeof(SPS2003Site).IsAssignableFrom(type);
        }
    }
}
