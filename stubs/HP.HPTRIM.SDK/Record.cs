// Stand-in for the HPE Content Manager SDK: records, record types, revisions, user fields and access,
// served from the dataset folder (see Database.cs). Only the members the exporter calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace HP.HPTRIM.SDK
{
    public enum BaseObjectTypes { Record, RecordType, Location }
    public enum RecordBehaviour { WorkingDocument, Container }
    public enum StringDisplayType { Default, TypeSpecific }
    public enum UserFieldFormats { AlphaNumeric, Number, Checkbox, HPRMDateTime, SystemDateTime, Decimal, Currency, ObjectPickList, Binary, Multiline, FloatZ }
    public enum AccessControlType { CanSee = 1, CanView = 2, CanModify = 3, CanAdmin = 4, CanGrant = 5, CanDestroy = 6, CanExempt = 7 }

    /// <summary>The record properties the stand-in serves (names read by the exporter's property ids).</summary>
    public enum PropertyIds
    {
        RecordTitle, RecordNumber, RecordRecordType, RecordContainer, RecordContainerTitle, RecordDateCreated,
        RecordDateModified, RecordDateRegistered, RecordAuthor, RecordCreator, RecordAssignee, RecordEditor,
        RecordOwnerLocation, RecordNotes, RecordExtension, RecordMimeType, RecordIsElectronic, RecordIsContainer,
        RecordDocumentSize, RecordRevisionCount, RecordExternalReference, RecordClassification, RecordPriority,
        RecordDateDue, RecordClient, FileSize, Bytes
    }

    public class TrimURI
    {
        private readonly long _value;
        internal TrimURI(long value) { _value = value; }
        public string UriAsString { get { return _value.ToString(CultureInfo.InvariantCulture); } }
        public override string ToString() { return UriAsString; }
    }

    public struct TrimDateTime
    {
        private readonly DateTime _value;
        internal TrimDateTime(DateTime value) { _value = value; }
        public int Year { get { return _value.Year == 1 && _value.Ticks == 0 ? 0 : _value.Year; } }
        public int Month { get { return _value.Month; } }
        public int DayInMonth { get { return _value.Day; } }
        public int Hour { get { return _value.Hour; } }
        public int Minute { get { return _value.Minute; } }
        public int Second { get { return _value.Second; } }
        public static DateTime operator -(TrimDateTime value, TimeSpan offset) { return value._value - offset; }
        public override string ToString() { return Year == 0 ? string.Empty : _value.ToString("s", CultureInfo.InvariantCulture); }
    }

    public struct TrimDecimal
    {
        private readonly decimal _value;
        internal TrimDecimal(decimal value) { _value = value; }
        public override string ToString() { return _value.ToString(CultureInfo.CurrentCulture); }
    }

    public abstract class TrimMainObject
    {
        internal TrimMainObject(Database database) { Database = database; }
        public Database Database { get; private set; }
        public abstract string Name { get; }
        public virtual string NameString { get { return Name; } }
        public TrimURI Uri { get; internal set; }
    }

    public class RecordType : TrimMainObject
    {
        private readonly string _name;
        private readonly List<FieldDefinition> _userFields = new List<FieldDefinition>();

        internal RecordType(string name, RecordBehaviour behaviour) : base(null)
        {
            _name = name;
            UsualBehaviour = behaviour;
        }

        public override string Name { get { return _name; } }
        public RecordBehaviour UsualBehaviour { get; private set; }
        public IEnumerable<FieldDefinition> UserFields { get { return _userFields; } }

        internal void AddUserField(string name)
        {
            if (!_userFields.Any(f => f.Name == name)) _userFields.Add(new FieldDefinition(null, name));
        }
    }

    public class FieldDefinition
    {
        public FieldDefinition(Database database, string name)
        {
            Name = name;
            Format = UserFieldFormats.AlphaNumeric;
        }

        public string Name { get; private set; }
        public UserFieldFormats Format { get; private set; }
    }

    public class UserFieldValue
    {
        private readonly string _text;
        internal UserFieldValue(string text) { _text = text ?? string.Empty; }
        public string AsString() { return _text; }
        public bool AsBool() { return bool.Parse(_text); }
        public DateTime AsDate() { return DateTime.Parse(_text, CultureInfo.InvariantCulture); }
        public int AsInt() { return int.Parse(_text, CultureInfo.InvariantCulture); }
        public double AsDouble() { return double.Parse(_text, CultureInfo.InvariantCulture); }
        public decimal AsDecimal() { return decimal.Parse(_text, CultureInfo.InvariantCulture); }
        public decimal AsCurrency() { return decimal.Parse(_text.TrimStart('$'), CultureInfo.InvariantCulture); }
        public bool IsCurrency() { return _text.StartsWith("$"); }
        public bool IsDecimal() { decimal d; return _text.Contains(".") && decimal.TryParse(_text, NumberStyles.Number, CultureInfo.InvariantCulture, out d); }
    }

    public class RecordAccessControl
    {
        private readonly RecordData _data;
        internal RecordAccessControl(RecordData data) { _data = data; }

        /// <summary>The locations named under the access type's key (CanSee, CanView, ...) in the record's metadata.</summary>
        public LocationList GetAccessLocations(int accessType)
        {
            var list = new LocationList();
            string names = _data.Get(((AccessControlType)accessType).ToString());
            if (!string.IsNullOrEmpty(names))
            {
                foreach (string name in names.Split(';').Select(n => n.Trim()).Where(n => n.Length > 0))
                    list.Add(_data.Dataset.FindLocation(name));
            }
            return list;
        }
    }

    public class Record : TrimMainObject
    {
        private readonly RecordData _data;

        public Record(Database database, string number) : this(database, database.Dataset.Find(number)) { }

        internal Record(Database database, RecordData data) : base(database)
        {
            _data = data;
            Uri = new TrimURI(data.Dataset.Records.IndexOf(data) + 1);
        }

        internal RecordData Data { get { return _data; } }
        public override string Name { get { return _data.Number; } }
        public string Number { get { return _data.Number; } }
        public string NameStringExtra { get { return _data.Get("RecordTitle") ?? System.IO.Path.GetFileNameWithoutExtension(_data.Path); } }
        public RecordType RecordType { get { return _data.Type; } }
        public bool IsContainer { get { return _data.IsContainer; } }
        public bool IsElectronic { get { return !_data.IsContainer; } }
        public string Extension { get { return _data.IsContainer ? string.Empty : System.IO.Path.GetExtension(_data.Path).TrimStart('.'); } }
        public string MimeType { get { return _data.IsContainer ? string.Empty : MimeTypeOf(_data.Path); } }
        public long DocumentSize { get { return _data.IsContainer ? 0 : new FileInfo(_data.Path).Length; } }
        public string History { get { return _data.Get("RecordHistory") ?? string.Empty; } }
        public string RelatedRecs { get { return _data.Get("RecordRelatedRecs") ?? string.Empty; } }
        public TrimDateTime DateCreated { get { return GetPropertyDate(PropertyIds.RecordDateCreated); } }
        public Location OwnerLocation
        {
            get
            {
                string owner = _data.Get("RecordOwnerLocation");
                return owner == null ? null : _data.Dataset.FindLocation(owner);
            }
        }
        public RecordAccessControl AccessControlList { get { return new RecordAccessControl(_data); } }
        public RecordRevisions ChildRevisions { get { return new RecordRevisions(this); } }
        public int RevisionNumber { get { return ChildRevisions.Count + 1; } }

        /// <summary>Writes the record's file to the path (a Windows path's backslashes name folders) and returns it.</summary>
        public string GetDocument(string path, bool checkOut, string comments, string extractOptions)
        {
            if (_data.IsContainer) throw new TrimException("Record " + Number + " has no electronic document.");
            return RecordRevision.CopyTo(_data.Path, path);
        }

        private static string MimeTypeOf(string path)
        {
            switch (System.IO.Path.GetExtension(path).ToLowerInvariant())
            {
                case ".txt": return "text/plain";
                case ".pdf": return "application/pdf";
                case ".doc": return "application/msword";
                case ".docx": return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                case ".xls": return "application/vnd.ms-excel";
                case ".xlsx": return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                case ".msg": return "application/vnd.ms-outlook";
                default: return "application/octet-stream";
            }
        }

        public UserFieldValue GetFieldValue(FieldDefinition field)
        {
            return new UserFieldValue(_data.Get("Field." + field.Name));
        }

        private object Value(PropertyIds id)
        {
            switch (id)
            {
                case PropertyIds.RecordTitle: return NameStringExtra;
                case PropertyIds.RecordNumber: return Number;
                case PropertyIds.RecordRecordType: return RecordType.Name;
                case PropertyIds.RecordContainer: return _data.Container == null ? string.Empty : _data.Container.Number;
                case PropertyIds.RecordContainerTitle: return _data.Container == null ? string.Empty : new Record(Database, _data.Container).NameStringExtra;
                case PropertyIds.RecordExtension: return Extension;
                case PropertyIds.RecordMimeType: return MimeType;
                case PropertyIds.RecordIsElectronic: return IsElectronic;
                case PropertyIds.RecordIsContainer: return IsContainer;
                case PropertyIds.RecordDocumentSize:
                case PropertyIds.FileSize:
                case PropertyIds.Bytes: return DocumentSize;
                case PropertyIds.RecordRevisionCount: return ChildRevisions.Count;
            }
            string text = _data.Get(id.ToString());
            if (text != null) return text;
            switch (id)
            {
                case PropertyIds.RecordDateCreated:
                case PropertyIds.RecordDateRegistered: return File.GetCreationTime(_data.Path);
                case PropertyIds.RecordDateModified: return File.GetLastWriteTime(_data.Path);
            }
            return null;
        }

        public string GetPropertyAsString(PropertyIds id, StringDisplayType displayType, bool qualified)
        {
            object value = Value(id);
            if (value is DateTime) return ((DateTime)value).ToString("s", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        public TrimDateTime GetPropertyDate(PropertyIds id)
        {
            object value = Value(id);
            if (value == null || (value as string) == string.Empty) return new TrimDateTime();
            return new TrimDateTime(value is DateTime ? (DateTime)value : DateTime.Parse((string)value, CultureInfo.InvariantCulture));
        }

        public bool GetPropertyBool(PropertyIds id) { return Convert.ToBoolean(Value(id) ?? false, CultureInfo.InvariantCulture); }
        public long GetPropertyLong(PropertyIds id) { return Convert.ToInt64(Value(id) ?? 0L, CultureInfo.InvariantCulture); }
        public TrimDecimal GetPropertyDecimal(PropertyIds id) { return new TrimDecimal(Convert.ToDecimal(Value(id) ?? 0m, CultureInfo.InvariantCulture)); }

        public TrimMainObject GetPropertyTrimObject(PropertyIds id)
        {
            string name = Value(id) as string;
            return string.IsNullOrEmpty(name) ? null : _data.Dataset.FindLocation(name);
        }
    }

    public class RecordRevision : TrimMainObject
    {
        private readonly Record _record;
        private readonly string _path;

        internal RecordRevision(Record record, string path, uint idx) : base(record.Database)
        {
            _record = record;
            _path = path;
            Idx = idx;
            Uri = new TrimURI(idx);
        }

        public uint Idx { get; private set; }
        public int RevisionNumber { get { return (int)Idx; } }
        public override string Name { get { return NameString; } }
        public override string NameString { get { return _record.Number + "\\" + System.IO.Path.GetFileNameWithoutExtension(_path); } }
        public string URN { get { return "trim:" + _record.Number + "/rev" + Idx; } }
        public TrimDateTime DateModified { get { return new TrimDateTime(File.GetLastWriteTime(_path)); } }
        public Location CheckedInBy { get { return _record.OwnerLocation; } }
        public string Extension { get { return System.IO.Path.GetExtension(_path).TrimStart('.'); } }
        public string DocumentType { get { return Extension.ToUpperInvariant() + " document"; } }
        public long Bytes { get { return new FileInfo(_path).Length; } }

        public string GetPropertyAsString(PropertyIds id, StringDisplayType displayType, bool qualified)
        {
            if (id == PropertyIds.Bytes || id == PropertyIds.FileSize) return Bytes.ToString(CultureInfo.InvariantCulture);
            return _record.GetPropertyAsString(id, displayType, qualified);
        }

        public string Extract(string path, bool checkOut)
        {
            return CopyTo(_path, path);
        }

        internal static string CopyTo(string source, string path)
        {
            string target = path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
            File.Copy(source, target, true);
            return target;
        }
    }

    public class RecordRevisions : IEnumerable
    {
        private readonly List<RecordRevision> _revisions = new List<RecordRevision>();

        internal RecordRevisions(Record record)
        {
            string folder = record.Data.Path + ".revisions";
            if (Directory.Exists(folder))
            {
                uint idx = 0;
                foreach (string file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
                    _revisions.Add(new RecordRevision(record, file, ++idx));
            }
        }

        public int Count { get { return _revisions.Count; } }

        public RecordRevision getItem(uint index)
        {
            return _revisions.FirstOrDefault(r => r.Idx == index);
        }

        public IEnumerator GetEnumerator() { return _revisions.GetEnumerator(); }
    }
}
