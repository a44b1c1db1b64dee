// Stand-in for the LiveLink API (com.opentext.api): the document, user and attribute functions the exporter
// calls, served from the session's content folder (see Store.cs). Every function returns 0 on success, or a
// status whose message the session gives (getStatusMessage). Objects carry no categories and no additional node
// attributes; category attribute calls and workspaces other than the Enterprise workspace answer 101001.
using System;
using System.IO;
using System.Linq;

namespace com.opentext.api
{
    public abstract class LAPI_Base
    {
        protected readonly LLSession Session;

        protected LAPI_Base(LLSession session)
        {
            Session = session;
        }

        /// <summary>Runs a call on the store and leaves its status on the session.</summary>
        private protected int Call(Func<Store, int> call)
        {
            var store = Session.GetStore();
            if (store == null) return Session.getStatus();
            int status = call(store);
            Session.SetStatus(status, store.LastMessage);
            return status;
        }

        protected int NotServed(string function)
        {
            Session.SetStatus(LLConnect.NotServed, "Function not served: " + function);
            return LLConnect.NotServed;
        }
    }

    public class LAPI_DOCUMENTS : LAPI_Base
    {
        public LAPI_DOCUMENTS(LLSession session) : base(session) { }

        public int GetServerInfo(LLValue info)
        {
            return Call(store =>
            {
                var r = new LLValue().setAssoc();
                r.add("ServerVersion", "10.5.0");
                r.add("serverDateTime", DateTime.Now);
                r.add("Server", Session.Server);
                info.setValue(r);
                return store.Ok();
            });
        }

        public int AccessEnterpriseWS(LLValue info)
        {
            return Call(store =>
            {
                info.setValue(store.NodeRecord(store.Root));
                return store.Ok();
            });
        }

        public int AccessPersonalWS(LLValue info) { return NotServed("AccessPersonalWS"); }

        public int AccessCategoryWS(LLValue info) { return NotServed("AccessCategoryWS"); }

        public int ListObjects(int volumeId, int nodeId, string viewName, string query, int permissions, LLValue children)
        {
            return Call(store =>
            {
                var node = store.Find(volumeId, nodeId);
                if (node == null) return store.Fail(Store.ErrorNotFound, "No object with id " + nodeId);
                var where = new Query(query);
                var table = LLValue.NewTable();
                foreach (var child in node.Children)
                {
                    var record = store.NodeRecord(child);
                    if (where.Matches(record)) table.add(record);
                }
                children.setValue(table);
                return store.Ok();
            });
        }

        public int GetObjectInfo(int volumeId, int nodeId, LLValue info)
        {
            return Call(store =>
            {
                var node = store.Find(volumeId, nodeId);
                if (node == null) return store.Fail(Store.ErrorNotFound, "No object with id " + nodeId);
                info.setValue(store.NodeRecord(node));
                return store.Ok();
            });
        }

        public int ListVersions(int volumeId, int nodeId, LLValue versions)
        {
            return Call(store =>
            {
                var node = store.Find(volumeId, nodeId);
                if (node == null) return store.Fail(Store.ErrorNotFound, "No object with id " + nodeId);
                var table = LLValue.NewTable();
                for (int i = 1; i <= node.VersionFiles.Count; i++) table.add(store.VersionRecord(node, i));
                versions.setValue(table);
                return store.Ok();
            });
        }

        public int FetchVersion(int volumeId, int nodeId, int versionId, string filePath)
        {
            return Call(store =>
            {
                using (var output = new FileStream(filePath, FileMode.Create))
                    return store.FetchVersion(volumeId, nodeId, versionId, output);
            });
        }

        public int FetchVersion(int volumeId, int nodeId, int versionId, BinaryWriter output)
        {
            return Call(store => store.FetchVersion(volumeId, nodeId, versionId, output.BaseStream));
        }

        public int GetObjectRights(int volumeId, int nodeId, LLValue rights)
        {
            return Call(store =>
            {
                var node = store.Find(volumeId, nodeId);
                if (node == null) return store.Fail(Store.ErrorNotFound, "No object with id " + nodeId);
                rights.setValue(store.Rights(node));
                return store.Ok();
            });
        }

        /// <summary>The object's audit trail; the folder keeps none, so it is empty.</summary>
        public int ListObjectAudit(int volumeId, int nodeId, LLValue audit)
        {
            return Call(store =>
            {
                if (store.Find(volumeId, nodeId) == null) return store.Fail(Store.ErrorNotFound, "No object with id " + nodeId);
                audit.setValue(LLValue.NewTable());
                return store.Ok();
            });
        }

        /// <summary>The object's categories: none.</summary>
        public int ListObjectCategoryIDs(LLValue objId, LLValue categoryIds)
        {
            return Call(store =>
            {
                categoryIds.setValue(LLValue.NewList());
                return store.Ok();
            });
        }

        /// <summary>The object's additional node (system) attribute values: the folder defines none.</summary>
        public int GetObjectAttributes(int volumeId, int nodeId, LLValue attributes)
        {
            return Call(store =>
            {
                if (store.Find(volumeId, nodeId) == null) return store.Fail(Store.ErrorNotFound, "No object with id " + nodeId);
                attributes.setValue(LLValue.NewTable());
                return store.Ok();
            });
        }

        /// <summary>The attributes of a category: "&lt;System&gt;" (the additional node attributes) has none; no other category exists.</summary>
        public int ListAttributes(string categoryName, LLValue attributes)
        {
            return Call(store =>
            {
                if (categoryName != "<System>") return store.Fail(Store.ErrorNotFound, "No category named " + categoryName);
                attributes.setValue(LLValue.NewTable());
                return store.Ok();
            });
        }

        public int GetObjectAttributesEx(LLValue objId, LLValue catId, LLValue catVersion) { return NotServed("GetObjectAttributesEx"); }
    }

    public class LAPI_ATTRIBUTES : LAPI_Base
    {
        public LAPI_ATTRIBUTES(LLSession session) : base(session) { }

        public int AttrGetInfo(LLValue catVersion, string attrName, LLValue attrPath, LLValue attrInfo) { return NotServed("AttrGetInfo"); }
        public int AttrGetValues(LLValue catVersion, string attrName, int attrValuesType, LLValue attrValuesPath, LLValue attrValues) { return NotServed("AttrGetValues"); }
        public int AttrListNames(LLValue catVersion, LLValue attrPath, LLValue attrNameList) { return NotServed("AttrListNames"); }
        public int AttrSetValues(LLValue catVersion, string attrName, int attrValuesType, LLValue attrValuesPath, LLValue attrValues) { return NotServed("AttrSetValues"); }
    }

    public class LAPI_USERS : LAPI_Base
    {
        public LAPI_USERS(LLSession session) : base(session) { }

        public int GetCurrentUserID(LLValue id)
        {
            return Call(store =>
            {
                id.setValue(LLValue.From(store.CurrentUserId));
                return store.Ok();
            });
        }

        public int GetUserInfo(string name, LLValue info)
        {
            return Call(store =>
            {
                var e = store.Entity(name);
                if (e == null || e.IsGroup) return store.Fail(Store.ErrorNotFound, "No user named " + name);
                info.setValue(store.EntityRecord(e));
                return store.Ok();
            });
        }

        public int GetUserGroupOrDomainByID(int id, LLValue info)
        {
            return Call(store =>
            {
                var e = store.Entity(id);
                if (e == null) return store.Fail(Store.ErrorNotFound, "No user or group with id " + id);
                info.setValue(store.EntityRecord(e));
                return store.Ok();
            });
        }

        public int ListUsers(LLValue users)
        {
            return Call(store =>
            {
                var table = LLValue.NewTable();
                foreach (var e in store.Users) table.add(store.EntityRecord(e));
                users.setValue(table);
                return store.Ok();
            });
        }

        public int ListGroups(int type, LLValue groups)
        {
            return Call(store =>
            {
                var table = LLValue.NewTable();
                foreach (var e in store.Groups) table.add(store.EntityRecord(e));
                groups.setValue(table);
                return store.Ok();
            });
        }

        /// <summary>The members of the group named name.</summary>
        public int ListMembers(int memberType, string name, LLValue members)
        {
            return Call(store =>
            {
                var group = store.Entity(name);
                if (group == null || !group.IsGroup) return store.Fail(Store.ErrorNotFound, "No group named " + name);
                var table = LLValue.NewTable();
                foreach (var member in group.Members.Select(store.Entity).Where(m => m != null))
                    table.add(store.EntityRecord(member));
                members.setValue(table);
                return store.Ok();
            });
        }
    }
}
