namespace Talnelio.LinkResolver.Common.ECM
{
    //http://www-10.lotus.com/ldd/appdevwiki.nsf/dx/ApplicationSoft_restrictionsRTE_Standard_linksJH_Quickref

    //     URL Format
    //Use this URL-syntax format to create a link to a document:

    //(http:// or https:// or notes:/)(server name)[:port]/(directory path)/(replica ID of the database)/(ReplicaID of the view which can be retrieved with handling the protocol)/(UNID of the document).
    //For example:

    //http://www.example.com:8081/notesbook.nsf/d19b7002b84fbafb8525670f006079ce/327e16fc016d39ff852562fa004b01b5
    
#region Helper classes
    #region Client Protocol
    public enum LotusNotesSourceType
    {
        NotesClient,
        NotesDomino,
        Client = NotesClient,
        Server = NotesDomino
    }

    /// <summary>
    /// Fields that are not present in a link stay null.
    /// </summary>
    public abstract class NotesUri
    {
        public string DbReplicaId { get; set; }

        public string ViewId { get; set; }

        public string DocumentId { get; set; }

        public string DatabaseName { get; set; } // dbReplica Id is used instead of DBPath to formulate query.

    }

    /// <summary>
    /// The first part of a client path decides the value: a replica id, a dotted database name, or
    /// a server name followed by a replica id or a database path.
    /// </summary>
    public enum ClientLinkType
    {
        StartsWithReplicaId = 0,
        StartsWithDbName,
        StartsWithSNDBPath,
        StartsWithSNRepId,
        // The query builder's names: links that carry ids, and links that carry names.
        WithId = StartsWithReplicaId,
        WithOpenNav = StartsWithSNRepId,
        WithViewNameOpen = StartsWithDbName,
        WithViewNameOpenNav = StartsWithSNDBPath
    }

    // Server Name + DBPath
    public enum DominoLinkType
    {
        StartsWithSNDBPath = 0,
        StartsWithSNRepId,
        WithDbName = StartsWithSNDBPath,
        WithDbReplicaId = StartsWithSNRepId
    }
    #endregion

    /// <summary>
    /// Unknown is the default value, and it remains when a path does not fit any of the known
    /// shapes.
    /// </summary>
    public enum LotusNotesLinkType
    {
        Unknown = 0,
        DatabaseLink,
        ViewLink,
        DocumentLink,
        Type1 = DatabaseLink,
        Type2 = ViewLink,
        Type3 = DocumentLink
    }
#endregion
}
