// Stand-in for the DM5 DECore browse library (DECoreLib): a session of browse objects. Its root holds
// the library of the current login (class DOCSOPEN.Library); the library holds one DOCSOPEN.Profile
// object per row of docsadm.PROFILE, read from the library database of the PCDCLIENTLib stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PCDCLIENTLib;

namespace DECoreLib
{
    public interface BCCoreCtx
    {
        void RegisterVariantParam(string name, object value);
    }

    public class BCCoreCtxClass : BCCoreCtx
    {
        readonly Dictionary<string, object> _params = new Dictionary<string, object>();
        public void RegisterVariantParam(string name, object value) { _params[name] = value; }
    }

    public class BCProperty
    {
        public string ID { get; set; }
        public string DisplayName { get; set; }
        public int Flags { get; set; }
        public int Type { get; set; }
    }

    public interface IBCObject
    {
        object GetProperty(string sid, string context, string property);
        IBCEnumObjects EnumChildObjects(BCCoreCtx context);
        IEnumerable EnumContentProperties(string sid, string context);
    }

    public interface IBCEnumObjects
    {
        void Next(int count, out IBCObject item);
    }

    public interface IBCSession
    {
        string SID { get; }
        IBCObject ObjectByID(string id);
        IBCEnumObjects EnumChildObjects(BCCoreCtx context);
    }

    public interface IBCSession2 : IBCSession
    {
        void Logoff();
    }

    public class BCEnumObjects : IBCEnumObjects
    {
        readonly IEnumerator<IBCObject> _items;
        public BCEnumObjects(IEnumerable<IBCObject> items) { _items = items.GetEnumerator(); }
        public void Next(int count, out IBCObject item) { item = _items.MoveNext() ? _items.Current : null; }
    }

    /// <summary>A browse object: the library ("Library:&lt;name&gt;") or a profile ("Profile:&lt;library&gt;:&lt;docnumber&gt;").</summary>
    public class BCObject : IBCObject
    {
        readonly Dictionary<string, object> _properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        readonly string _library;

        internal BCObject(string library, string id, string displayName, string className, object docNumber)
        {
            _library = library;
            _properties["ID"] = id;
            _properties["DECID"] = id;
            _properties["DisplayName"] = displayName;
            _properties["Class"] = className;
            if (docNumber != null)
            {
                _properties["DOCNUM"] = docNumber.ToString();
                _properties["DOCNAME"] = displayName;
            }
        }

        public object GetProperty(string sid, string context, string property)
        {
            object value;
            return _properties.TryGetValue(property, out value) ? value : null;
        }

        public IBCEnumObjects EnumChildObjects(BCCoreCtx context)
        {
            if ((string)_properties["Class"] != "DOCSOPEN.Library")
                return new BCEnumObjects(new IBCObject[0]);
            var profiles = DM5LibraryStore.Query(_library, "SELECT DOCNUMBER, DOCNAME FROM docsadm.PROFILE ORDER BY DOCNUMBER");
            return new BCEnumObjects(profiles.Select(p => (IBCObject)new BCObject(_library,
                "Profile:" + _library + ":" + p[0], (p[1] ?? "").ToString(), "DOCSOPEN.Profile", p[0])).ToList());
        }

        public IEnumerable EnumContentProperties(string sid, string context) { return null; }

        internal static IBCObject Library(string library)
        {
            return new BCObject(library, "Library:" + library, library, "DOCSOPEN.Library", null);
        }
    }

    public class BCSessionClass : IBCSession2
    {
        readonly string _sid = Guid.NewGuid().ToString("N");

        public string SID { get { return _sid; } }

        public IBCObject ObjectByID(string id)
        {
            string[] parts = (id ?? "").Split(':');
            if (parts.Length == 2 && parts[0] == "Library" && DM5LibraryStore.Exists(parts[1]))
                return BCObject.Library(parts[1]);
            if (parts.Length == 3 && parts[0] == "Profile")
            {
                var rows = DM5LibraryStore.Query(parts[1], "SELECT DOCNUMBER, DOCNAME FROM docsadm.PROFILE WHERE DOCNUMBER = @p0", parts[2]);
                if (rows.Count > 0)
                    return new BCObject(parts[1], id, (rows[0][1] ?? "").ToString(), "DOCSOPEN.Profile", rows[0][0]);
            }
            throw new ArgumentException("No object with ID " + id);
        }

        /// <summary>The root: the library of the current login.</summary>
        public IBCEnumObjects EnumChildObjects(BCCoreCtx context)
        {
            string library = DM5LibraryStore.CurrentLibrary;
            return new BCEnumObjects(DM5LibraryStore.Exists(library) ? new[] { BCObject.Library(library) } : new IBCObject[0]);
        }

        public void Logoff() { }
    }
}
