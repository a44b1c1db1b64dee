// Stand-in for PKMCDO (COM interop), SharePoint Portal Server 2001's store objects: the workspace,
// folder and document objects the SharePoint 2001 exporter opens by URL through their data source, with
// the members it reads, answered from the workspace folder (WorkspaceFolder) that the setting names.
using System;
using System.Runtime.InteropServices;

namespace PKMCDO
{
    public enum ConnectModeEnum
    {
        adModeUnknown = 0,
        adModeRead = 1,
        adModeWrite = 2,
        adModeReadWrite = 3
    }

    public enum RecordCreateOptionsEnum
    {
        adFailIfNotExists = -1,
        adCreateNonCollection = 0,
        adCreateCollection = 8192
    }

    public enum RecordOpenOptionsEnum
    {
        adOpenRecordUnspecified = -1,
        adOpenSource = 8388608
    }

    public interface IDataSource
    {
        void Open(string SourceURL, object ActiveConnection, ConnectModeEnum Mode, RecordCreateOptionsEnum CreateOptions,
            RecordOpenOptionsEnum Options, string UserName, string Password);
    }

    public interface KnowledgeFolder
    {
        IDataSource DataSource { get; }
        string DisplayName { get; }
        string ContentClass { get; }
        string ParentName { get; }
        bool IsHidden { get; }
        bool IsReadOnly { get; }
        object PublishingModel { get; }
        object Coordinators { get; }
        object Authors { get; }
        object Approvers { get; }
        object Readers { get; }
    }

    public interface KnowledgeDocument
    {
        IDataSource DataSource { get; }
        string DisplayName { get; }
        string ParentName { get; }
        object NoAccess { get; }
    }

    /// <summary>An item of the store, opened by its URL ("http://server/workspace/Documents/...").</summary>
    public abstract class KnowledgeItem : IDataSource
    {
        private string _url;
        protected WorkspaceResource Item;

        public IDataSource DataSource { get { return this; } }

        public void Open(string SourceURL, object ActiveConnection, ConnectModeEnum Mode, RecordCreateOptionsEnum CreateOptions,
            RecordOpenOptionsEnum Options, string UserName, string Password)
        {
            Item = WorkspaceFolder.Find(WorkspaceFolder.Root, Uri.UnescapeDataString(new Uri(SourceURL).AbsolutePath));
            if (Item == null)
                throw new COMException("The item does not exist: " + SourceURL);
            _url = SourceURL.TrimEnd('/');
        }

        protected WorkspaceResource Opened
        {
            get
            {
                if (Item == null)
                    throw new COMException("The object is not open.");
                return Item;
            }
        }

        public string DisplayName { get { return Opened.Get("DAV:displayname"); } }

        public string ContentClass { get { return Opened.Get("DAV:contentclass"); } }

        public string ParentName { get { return Opened == null ? null : _url.Substring(0, _url.LastIndexOf('/')); } }

        protected bool Flag(string name)
        {
            string value = Opened.Get(name);
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }

    public class KnowledgeFolderClass : KnowledgeItem, KnowledgeFolder
    {
        public bool IsHidden { get { return Flag("IsHidden"); } }
        public bool IsReadOnly { get { return Flag("IsReadOnly"); } }
        public object PublishingModel { get { return Opened.Get("PublishingModel"); } }
        public object Coordinators { get { return Opened.RoleMembers("Coordinators"); } }
        public object Authors { get { return Opened.RoleMembers("Authors"); } }
        public object Approvers { get { return Opened.RoleMembers("Approvers"); } }
        public object Readers { get { return Opened.RoleMembers("Readers"); } }
    }

    public class KnowledgeDocumentClass : KnowledgeItem, KnowledgeDocument
    {
        public object NoAccess
        {
            get
            {
                System.Collections.Generic.List<string> users;
                return Opened.Properties.TryGetValue("NoAccess", out users) ? users.ToArray() : new object[0];
            }
        }
    }

    /// <summary>The workspace object; made only where the store is there (the setting names its folder).</summary>
    public class KnowledgeWorkspaceClass : KnowledgeItem
    {
        public KnowledgeWorkspaceClass()
        {
            GC.KeepAlive(WorkspaceFolder.Root);
        }
    }
}
