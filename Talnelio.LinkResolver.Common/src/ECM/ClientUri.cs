namespace Talnelio.LinkResolver.Common.ECM
{
    //Notes:////489364823DF32F9F7D557F9C6095B576/34fc40d2aa79eeee8525719700480d59/54f7d77050e094c48625778f0055f4b9
    
    // http://www-10.lotus.com/ldd/appdevwiki.nsf/dx/ApplicationSoft_restrictionsRTE_Standard_linksJH_Quickref (Client Formats > 1)

    // Notes://dbPath/dbReplicaId/vievUnid/docUnid
    
    //http://www-10.lotus.com/ldd/appdevwiki.nsf/dx/ApplicationSoft_restrictionsRTE_Standard_linksJH_Quickref (Notes URL Formats)
    //Notes:///(server name in c:net:prefix file)/(path to the database)/(replica ID). With C:NET:prefix file

    //Premise : dbReplicaId will be used for all link type. No usage of dbpath as of now.
    #region Client Variants

    public class ClientUri : NotesUri
    {
        public string[] NotesIdParts { get; set; }
        /// <summary>
        /// These flags are set only when the matching id is made only of zeros.
        /// </summary>
        public bool IsDocumentIdZero { get; set; } // Will be needed when ObjId is constructed out of parts.
        public bool IsViewIdZero { get; set; } // Will be needed when ObjId is constructed out of parts.

        /// <summary>
        /// Set on the path form by FindClientLinkType. Query-form links get StartsWithReplicaId.
        /// </summary>
        public ClientLinkType LinkType { get; set; }
    }

    #endregion
}
