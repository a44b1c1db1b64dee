// Stand-in for the DM5 DOCSObjects library: application login, libraries, profiles (the columns of the
// document's docsadm.PROFILE row), versions (docsadm.VERSIONS, files from docsadm.COMPONENTS.PATH) and
// trustees (docsadm.SECURITY: THING = the profile's SYSTEM_ID, PERSONORGROUP = a PEOPLE or GROUPS
// SYSTEM_ID, ACCESSRIGHTS = the rights below as bits), read from the library database of the
// PCDCLIENTLib stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PCDCLIENTLib;

namespace DOCSObjects
{
    public enum ProfileStatus { psAVAILABLE, psREADONLY, psCHECKEDOUT, psPROFEDITED, psDOCEDITED, psINDEXED, psARCHIVED, psBEINGARCHIVED, psDELETED, psNOTAVAIL }
    public enum ColumnTypes { MPROP_COLUMN_CHAR, MPROP_COLUMN_DATE, MPROP_COLUMN_LONG, MPROP_COLUMN_MEMO, MPROP_COLUMN_TIME, MPROP_COLUMN_VUELIST }
    public enum VersionStatus { vsAVAILABLE, vsREADONLY, vsCHECKEDOUT, vsPUBLISHED }

    public interface ILibrary
    {
        string Name { get; }
        string UserName { get; }
        bool IsPrimary { get; }
    }

    public class Library : ILibrary
    {
        public string Name { get; set; }
        public string UserName { get; set; }
        public bool IsPrimary { get; set; }
    }

    public interface IApplication2
    {
        void Login(string library, string user, string password, string domain);
        int ErrCode { get; }
        string ErrText { get; }
        string DST { get; }
        ILibrary CurrentLibrary { get; }
        IEnumerable Libraries { get; }
    }

    public class ApplicationClass : IApplication2
    {
        public void Login(string library, string user, string password, string domain)
        {
            // No library given: the user logs into the primary one (the first), as the client does.
            if (string.IsNullOrEmpty(library))
                library = DM5LibraryStore.Libraries().FirstOrDefault() ?? string.Empty;
            string error = DM5LibraryStore.CheckLogin(library, user, password);
            ErrCode = error == null ? 0 : -1;
            ErrText = error ?? string.Empty;
            if (error == null)
            {
                DM5LibraryStore.CurrentLibrary = library;
                DM5LibraryStore.CurrentUser = user;
            }
        }

        public int ErrCode { get; private set; }
        public string ErrText { get; private set; }
        public string DST { get { return ErrCode == 0 ? "DST:" + DM5LibraryStore.CurrentLibrary + ":" + DM5LibraryStore.CurrentUser : null; } }

        public ILibrary CurrentLibrary
        {
            get { return new Library { Name = DM5LibraryStore.CurrentLibrary, UserName = DM5LibraryStore.CurrentUser ?? "", IsPrimary = true }; }
        }

        public IEnumerable Libraries
        {
            get
            {
                string[] names = DM5LibraryStore.Libraries();
                return names.Select((n, i) => (ILibrary)new Library { Name = n, IsPrimary = i == 0, UserName = DM5LibraryStore.CurrentUser ?? "" }).ToList();
            }
        }
    }

    /// <summary>One column of a profile: its SQL name (the PROFILE column), value and type.</summary>
    public class Column
    {
        public string Name { get; set; }
        public string SQLName { get; set; }
        public object Value { get; set; }
        public bool HasLookup { get; set; }
        public int Type { get; set; }
    }

    public interface IVersion
    {
        int DownloadFile(object path);
        string FilePath { get; }
    }

    public interface IVersion4 : IVersion
    {
        int VersionID { get; }
        string VersionLabel { get; }
        string Comment { get; }
        DateTime LastEditDate { get; }
        string Typist { get; }
        string Author { get; }
        IProfile Profile { get; }
        int VersionStatus { get; }
    }

    public class Version : IVersion4
    {
        public int VersionID { get; set; }
        public string VersionLabel { get; set; }
        public string Comment { get; set; }
        public DateTime LastEditDate { get; set; }
        public string Typist { get; set; }
        public string Author { get; set; }
        public IProfile Profile { get; set; }
        public int VersionStatus { get; set; }
        public string FilePath { get; set; }

        /// <summary>The file is on this machine already; 0 when it is there.</summary>
        public int DownloadFile(object path) { return FilePath != null && File.Exists(FilePath) ? 0 : -1; }
    }

    public class Versions : IEnumerable
    {
        readonly List<Version> _versions;
        public Versions(List<Version> versions) { _versions = versions; }
        public IVersion4 this[object label] { get { return _versions.First(v => v.VersionLabel == label.ToString() || v.VersionID.ToString() == label.ToString()); } }
        public IEnumerator GetEnumerator() { return _versions.GetEnumerator(); }
    }

    public interface IProfileTrustee
    {
        string Name { get; }
        bool IsGroup { get; }
        bool CanViewProfile { get; }
        bool CanEditProfile { get; }
        bool CanViewDocument { get; }
        bool CanRetrieve { get; }
        bool CanEditDocument { get; }
        bool CanCopy { get; }
        bool CanDelete { get; }
        bool CanControlAccess { get; }
    }

    public interface IProfileTrustee2 : IProfileTrustee
    {
        int AccessViewPublishedOnly { get; }
    }

    public interface IProjectTrustee
    {
        string Name { get; }
        bool IsGroup { get; }
        bool CanViewProject { get; }
        bool CanEditProject { get; }
        bool CanDeleteProject { get; }
    }

    public interface ISearchTrustee
    {
        string Name { get; }
        bool IsGroup { get; }
        bool CanViewSearch { get; }
        bool CanEditSearch { get; }
        bool CanDeleteSearch { get; }
    }

    /// <summary>A trustee with its rights as bits: 1 view profile, 2 edit profile, 4 view document,
    /// 8 retrieve, 16 edit document, 32 copy, 64 delete, 128 control access, 256 view published only.</summary>
    public class Trustee : IProfileTrustee2, IProjectTrustee, ISearchTrustee
    {
        public string Name { get; set; }
        public bool IsGroup { get; set; }
        public int Rights { get; set; }
        bool Has(int bit) { return (Rights & bit) != 0; }
        public bool CanViewProfile { get { return Has(1); } }
        public bool CanEditProfile { get { return Has(2); } }
        public bool CanViewDocument { get { return Has(4); } }
        public bool CanRetrieve { get { return Has(8); } }
        public bool CanEditDocument { get { return Has(16); } }
        public bool CanCopy { get { return Has(32); } }
        public bool CanDelete { get { return Has(64); } }
        public bool CanControlAccess { get { return Has(128); } }
        public int AccessViewPublishedOnly { get { return Has(256) ? 1 : 0; } }
        public bool CanViewProject { get { return Has(1); } }
        public bool CanEditProject { get { return Has(2); } }
        public bool CanDeleteProject { get { return Has(64); } }
        public bool CanViewSearch { get { return Has(1); } }
        public bool CanEditSearch { get { return Has(2); } }
        public bool CanDeleteSearch { get { return Has(64); } }
    }

    public interface ITrusteeCollection : IEnumerable { }
    public interface TrusteeCollection : ITrusteeCollection { }

    public class TrusteeCollectionClass : TrusteeCollection
    {
        readonly List<Trustee> _trustees;
        public TrusteeCollectionClass(List<Trustee> trustees) { _trustees = trustees; }
        public IEnumerator GetEnumerator() { return _trustees.GetEnumerator(); }
    }

    public interface IProject2 { TrusteeCollection Trustees { get; } }
    public interface ISearch { TrusteeCollection Trustees { get; } }

    public interface IProfile
    {
        void SetDocument(string library, int docNumber);
        IEnumerable<Column> Columns { get; }
        int DocNumber { get; }
        string FormName { get; }
        Versions Versions { get; }
        IVersion4 LastVersion { get; }
        IVersion4 CurrentVersion { get; }
        TrusteeCollection Trustees { get; }
    }

    public class ProfileClass : IProfile
    {
        string _library;
        readonly List<Column> _columns = new List<Column>();
        List<Version> _versions = new List<Version>();
        object _systemId;

        public void SetDocument(string library, int docNumber)
        {
            _library = library;
            DocNumber = docNumber;
            _columns.Clear();
            List<object[]> columns = DM5LibraryStore.Query(library, "SELECT name, type FROM pragma_table_info('PROFILE')");
            List<object[]> rows = DM5LibraryStore.Query(library, "SELECT * FROM docsadm.PROFILE WHERE DOCNUMBER = @p0", docNumber);
            if (rows.Count == 0)
                throw new InvalidOperationException("Document " + docNumber + " was not found in library " + library + ".");
            for (int i = 0; i < columns.Count; i++)
            {
                string name = columns[i][0].ToString();
                string type = (columns[i][1] ?? "").ToString().ToUpperInvariant();
                _columns.Add(new Column
                {
                    Name = name,
                    SQLName = name.ToUpperInvariant(),
                    Value = rows[0][i],
                    Type = (int)(type.Contains("DATE") ? ColumnTypes.MPROP_COLUMN_DATE
                               : type.Contains("INT") ? ColumnTypes.MPROP_COLUMN_LONG
                               : type.Contains("MEMO") || type.Contains("CLOB") ? ColumnTypes.MPROP_COLUMN_MEMO
                               : ColumnTypes.MPROP_COLUMN_CHAR)
                });
                if (string.Equals(name, "SYSTEM_ID", StringComparison.OrdinalIgnoreCase)) _systemId = rows[0][i];
                if (string.Equals(name, "FORM_NAME", StringComparison.OrdinalIgnoreCase)) FormName = rows[0][i] as string;
            }

            _versions = new List<Version>();
            foreach (object[] v in DM5LibraryStore.Query(library,
                "SELECT v.VERSION_ID, v.VERSION_LABEL, v.COMMENTS, v.LASTEDITDATE, v.TYPIST, v.AUTHOR, v.STATUS, c.PATH " +
                "FROM docsadm.VERSIONS v LEFT OUTER JOIN docsadm.COMPONENTS c ON c.VERSION_ID = v.VERSION_ID " +
                "WHERE v.DOCNUMBER = @p0 ORDER BY v.VERSION_ID", docNumber))
            {
                DateTime edited;
                _versions.Add(new Version
                {
                    VersionID = Convert.ToInt32(v[0]),
                    VersionLabel = (v[1] ?? "").ToString(),
                    Comment = (v[2] ?? "").ToString(),
                    LastEditDate = v[3] != null && DateTime.TryParse(v[3].ToString(), out edited) ? edited : DateTime.MinValue,
                    Typist = v[4] as string,
                    Author = v[5] as string,
                    VersionStatus = v[6] == null ? 0 : Convert.ToInt32(v[6]),
                    FilePath = v[7] == null ? null : Path.Combine(DM5LibraryStore.Folder, v[7].ToString()),
                    Profile = this
                });
            }
        }

        public IEnumerable<Column> Columns { get { return _columns; } }
        public int DocNumber { get; private set; }
        public string FormName { get; private set; }
        public Versions Versions { get { return new Versions(_versions); } }
        public IVersion4 LastVersion { get { return _versions.LastOrDefault(); } }
        public IVersion4 CurrentVersion { get { return _versions.LastOrDefault(); } }

        public TrusteeCollection Trustees
        {
            get
            {
                var trustees = new List<Trustee>();
                if (DM5LibraryStore.HasTable(_library, "SECURITY"))
                {
                    foreach (object[] t in DM5LibraryStore.Query(_library,
                        "SELECT COALESCE(p.USER_ID, g.GROUP_ID), g.GROUP_ID IS NOT NULL, s.ACCESSRIGHTS FROM docsadm.SECURITY s " +
                        "LEFT OUTER JOIN docsadm.PEOPLE p ON p.SYSTEM_ID = s.PERSONORGROUP " +
                        "LEFT OUTER JOIN docsadm.GROUPS g ON g.SYSTEM_ID = s.PERSONORGROUP WHERE s.THING = @p0", _systemId))
                    {
                        if (t[0] != null)
                            trustees.Add(new Trustee { Name = t[0].ToString(), IsGroup = Convert.ToInt64(t[1]) != 0, Rights = Convert.ToInt32(t[2]) });
                    }
                }
                return new TrusteeCollectionClass(trustees);
            }
        }
    }
}
