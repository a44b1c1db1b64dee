/*
 * Classifies Lotus Notes links as database, view or document links and extracts their server,
 * database path, replica, view and document ids. DetermineLinkType sends links beginning "Notes:"
 * to the client parser and everything else to the Domino parser. Each parser first looks for
 * query-string keys such as dbreplicaid and falls back to a path-based parser when none is
 * present. The result is a LotusNotesLinkFormat whose NotesUri is a ClientUri or DominoUri, and
 * FormatSourceUrl turns a query-string-parsed result back into a plain path-style link. All
 * members are static, and the only shared state is a compiled regex.
 */
using System;
using System.Web;
using System.Text.RegularExpressions;

namespace Talnelio.LinkResolver.Common.ECM
{
    public class LotusNotesCommon
    {
        /// <summary>
        /// Matches strings made only of '0' characters, at least one of them; an id that matches
        /// raises IsViewIdZero or IsDocumentIdZero and leads to a broader link kind.
        /// </summary>
        private static readonly Regex ZeroStringRegex = new Regex("^[0]+$", RegexOptions.Compiled);

        public static LotusNotesLinkFormat DetermineLinkType(string sourceUrl)
        {
            LotusNotesLinkFormat linkFormat;
            LotusNotesSourceType sourceType = DetermineLotusNotesLinkSourceType(sourceUrl);
            switch (sourceType)
            {
                case LotusNotesSourceType.NotesClient:
                    linkFormat = DetermineClientLinkFormat(sourceUrl);
                    break;
                default:
                    linkFormat = DetermineDominoLinkFormat(sourceUrl);
                    break;
            }
            linkFormat.SourceType = sourceType;
            return linkFormat;
        }
     
        /// <summary>
        /// Reads a client link from query-string keys and hands it to the path-style parser when
        /// none of dbpath, dbreplicaid, viewunid and documentunid is present; the caller must pass
        /// a non-null string.
        /// </summary>
        public static LotusNotesLinkFormat DetermineClientLinkFormat(string sourceUrl)
        {
            LotusNotesLinkFormat linkFormat = new LotusNotesLinkFormat();
            ClientUri uri = new ClientUri();
            // ParseQueryString is given the text after the first "?" (or the whole string when
            // there is none), so a key matches when it follows "?" or "&".
            var args = HttpUtility.ParseQueryString(sourceUrl.Substring(sourceUrl.IndexOf('?') + 1));
            string dbPath = args["dbpath"];
            string repId = args["dbreplicaid"];
            string viewid = args["viewunid"];
            string docId = args["documentunid"];
            
             // Any one key being present keeps the query-string route, even if the other keys are
             // missing.
             if (dbPath == null && repId == null && viewid == null && docId == null)
             {
                 return DetermineClientLink2Format(sourceUrl);
             }

            linkFormat.ExporterFormattedLink = true;

            uri.DatabaseName = dbPath;
            uri.DbReplicaId = repId;
            // Both flags start false and are raised only when the matching id is all zeros.
            uri.IsViewIdZero = false;
            uri.IsDocumentIdZero = false;
            uri.LinkType = ClientLinkType.StartsWithReplicaId; //Just an assumption.

            // With all three ids, the all-zero test decides the kind. A zero document id gives a
            // view link, or a database link when the view id is zero too; a zero view id with a
            // real document id still gives a document link. Example: viewunid=0000 and
            // documentunid=ABC1 give DocumentLink with IsViewIdZero true.
            if (repId != null && viewid != null && docId != null)
            {
                int viewIdZeroChkResult = GetZeroString(viewid);
                int docIdZeroChkResult = GetZeroString(docId);
                uri.ViewId = viewid;
                uri.DocumentId = docId;
                if (docIdZeroChkResult == 0)
                {
                    uri.IsDocumentIdZero = true;
                    if (viewIdZeroChkResult == 0)
                    {
                        uri.IsViewIdZero = true;
                        linkFormat.LinkType = LotusNotesLinkType.DatabaseLink;
                    }
                    else
                    {
                        linkFormat.LinkType = LotusNotesLinkType.ViewLink;
                    }
                }
                else if (viewIdZeroChkResult == 0)
                {
                    uri.IsViewIdZero = true;
                    if (docIdZeroChkResult == 0)
                    {
                        uri.IsDocumentIdZero = true;
                        linkFormat.LinkType = LotusNotesLinkType.DatabaseLink;
                    }
                    else
                    {
                        linkFormat.LinkType = LotusNotesLinkType.DocumentLink;
                    }
                }
                else
                {
                    linkFormat.LinkType = LotusNotesLinkType.DocumentLink;
                }

                
            }
            else if (repId != null && viewid != null)
            {
                // Replica and view ids but no document id: DocumentId stays null, and the link is
                // a view link unless the view id is all zeros.
                int viewIdZeroChkResult = GetZeroString(viewid);
                uri.ViewId = viewid;
                if (viewIdZeroChkResult == 0)
                {
                    uri.IsViewIdZero = true;
                    linkFormat.LinkType = LotusNotesLinkType.DatabaseLink;
                }
                else
                {
                    linkFormat.LinkType = LotusNotesLinkType.ViewLink;
                }
            }
            else
            {
                // Every other combination, including a view or document id sent without a replica
                // id, becomes a database link, and those ids are not copied into the uri.
                linkFormat.LinkType = LotusNotesLinkType.DatabaseLink;
            }

            linkFormat.NotesUri = uri;
            return linkFormat;
        }
        
       // Notes:///LGBSC/07/5A/173BBA1865DD2BA85258204055675CBA
       //Notes:///854257710074F723/0/2d2403f55b6f952d862566880054af3b/173BBA1865DD2BA85258204055675CBA


       #region Client variant methods

       private static ClientLinkType FindClientLinkType(string[] notesIdParts)
       {
            if(notesIdParts == null || notesIdParts.Length==0)
                return ClientLinkType.StartsWithDbName;

            if(IsDbReplicaId(notesIdParts[0]))
                return ClientLinkType.StartsWithReplicaId;

            // Example: ["mail.nsf","V1"] returns StartsWithDbName.
            if(notesIdParts[0].Contains("."))
            {
                return ClientLinkType.StartsWithDbName;
            }
            
            // From here the first part is taken as a server name. Example:
            // ["SRV","0123456789ABCDEF","V1"] returns StartsWithSNRepId, while
            // ["SRV","mail","a.nsf"] returns StartsWithSNDBPath.
            if(notesIdParts.Length>1)
            {
                if(IsDbReplicaId(notesIdParts[1]))
                    return ClientLinkType.StartsWithSNRepId;

                int dbNameIndex = -1;
                for(int index = 0;index < notesIdParts.Length;index++)
                {
                    if(notesIdParts[index].Contains("."))
                    {
                        dbNameIndex = index;
                        break;
                    }
                }
                
                // With no replica id in second place and no dotted part anywhere, the shape is
                // unknown, and this exception propagates out of DetermineClientLink2Format.
                if(dbNameIndex == -1)
                {
                    throw new Exception("Unknown Lotus Notes link format");
                }

                return ClientLinkType.StartsWithSNDBPath;
            }

            // A single part that is neither a replica id nor dotted is treated as a database name,
            // e.g. ["names"].
            return ClientLinkType.StartsWithDbName;
            
       }

        private static bool IsDbReplicaId(string dbReplicaId)
        {
            // True only for exactly 16 hexadecimal characters in either case, so
            // "0123456789abcdef" matches and a 15- or 17-character string does not; a null
            // argument makes Regex.IsMatch throw.
            return Regex.IsMatch(dbReplicaId, @"^[0-9A-F]{16}$", RegexOptions.IgnoreCase); 
        }

        /// <summary>
        /// Parse Lotus Notes client link protocol format (2) into Notes URI for migration purposes.
        /// </summary>
        public static LotusNotesLinkFormat DetermineClientLink2Format(string sourceUrl)
       {
           // ExporterFormattedLink false makes FormatSourceUrl return the input unchanged for
           // results from this parser.
           LotusNotesLinkFormat linkFormat = new LotusNotesLinkFormat {ExporterFormattedLink = false};

           ClientUri uri = new ClientUri();

           // Null, empty or under-9-character input skips parsing: the whole input becomes the
           // only part, no ids are set and LinkType stays Unknown.
           if ((string.IsNullOrEmpty(sourceUrl)) || (sourceUrl.Length < 9))
           {
               uri.NotesIdParts = new string[] { sourceUrl };
               uri.IsViewIdZero = false;
               uri.IsDocumentIdZero = false;

               linkFormat.NotesUri = uri;
               return linkFormat;
           }


           uri.NotesIdParts = sourceUrl.Substring(9).Split('/');
           // Can throw for a server-first path that has neither a replica id nor a dotted part.
           uri.LinkType = FindClientLinkType(uri.NotesIdParts);
           uri.IsViewIdZero = false;
           uri.IsDocumentIdZero = false;
           switch (uri.LinkType)
           {
                // Server name followed by a dotted database path: the number of parts after the
                // first dotted part decides the kind. Example: in ["SRV","db","a.nsf","V1"] the
                // dotted part is one before last, so this is a view link with DatabaseName
                // "db/a.nsf" and ViewId "V1".
                case ClientLinkType.StartsWithSNDBPath:
                   int dbNameIndex = -1;
                   for(int index = 0;index < uri.NotesIdParts.Length;index++)
                   {
                       if(uri.NotesIdParts[index].Contains("."))
                       {
                           dbNameIndex = index;
                           break;
                       }
                   }
                    // With three or more parts after the dotted one, none of these branches
                    // applies and LinkType stays Unknown.
                    if(dbNameIndex == uri.NotesIdParts.Length - 1)   // DatabaseUri
                    {
                        linkFormat.LinkType = LotusNotesLinkType.DatabaseLink;
                       // GetDbPath joins parts 1 up to the dotted one, leaving out part 0, the
                       // server name.
                       uri.DatabaseName = GetDbPath(dbNameIndex,uri.NotesIdParts);

                    }
                    else if (dbNameIndex == uri.NotesIdParts.Length - 2)
                    {
                        linkFormat.LinkType = LotusNotesLinkType.ViewLink;
                       uri.DatabaseName = GetDbPath(dbNameIndex,uri.NotesIdParts);
                        uri.ViewId = uri.NotesIdParts[dbNameIndex + 1];
                    }
                    else if (dbNameIndex == uri.NotesIdParts.Length - 3)
                    {
                        linkFormat.LinkType = LotusNotesLinkType.DocumentLink;
                       uri.DatabaseName = GetDbPath(dbNameIndex,uri.NotesIdParts);
                        uri.ViewId = uri.NotesIdParts[dbNameIndex + 1];
                        uri.DocumentId = uri.NotesIdParts[dbNameIndex + 2];
                    }
                    break;
                // Part 0 is the server name and part 1 the replica id; parts 2 and 3, when
                // present, are the view and document ids.
                case ClientLinkType.StartsWithSNRepId:
                  

                   
                    // Uses the same zero rules as the query-string form. Example: a server, a
                    // replica id, "0" and "D1" give a document link with IsViewIdZero true.
                    if (uri.NotesIdParts.Length == 4)
                    {
                        int viewIdZeroChkResult = GetZeroString(uri.NotesIdParts[2]);
                        int docIdZeroChkResult = GetZeroString(uri.NotesIdParts[3]);
    
                        uri.DbReplicaId = uri.NotesIdParts[1];
                        uri.ViewId = uri.NotesIdParts[2];
                        uri.DocumentId = uri.NotesIdParts[3];

                        if (docIdZeroChkResult == 0)
                        {
                            uri.IsDocumentIdZero = true;
                            if (viewIdZeroChkResult == 0)
                            {
                                uri.IsViewIdZero = true;
                                linkFormat.LinkType = LotusNotesLinkType.DatabaseLink;
                            }
                            else
                            {
                                linkFormat.LinkType = LotusNotesLinkType.ViewLink;
                            }
                        }
                        else if (viewIdZeroChkResult == 0)
                        {
                            uri.IsViewIdZero = true;
                            if (docIdZeroChkResult == 0)
                            {
                                uri.IsDocumentIdZero = true;
                                linkFormat.LinkType = LotusNotesLinkType.DatabaseLink;
                            }
                            else
                            {
                                linkFormat.LinkType = LotusNotesLinkType.DocumentLink;
                            }
                        }
                        else
                        {
                            linkFormat.LinkType = LotusNotesLinkType.DocumentLink;
                        }
                    }
                    else if (uri.NotesIdParts.Length == 3)
                    {
                        uri.DbReplicaId = uri.NotesIdParts[1];
                        uri.ViewId = uri.NotesIdParts[2];
                       

                        int viewIdZeroChkResult = GetZeroString(uri.NotesIdParts[2]);

                        if (viewIdZeroChkResult == 0)
                        {
                            uri.IsViewIdZero = true;
                            linkFormat.LinkType = LotusNotesLinkType.DatabaseLink;
                        }
                        else
                        {
                            linkFormat.LinkType = LotusNotesLinkType.ViewLink;
                        }
                    }
                    else
                    {
                        // With two parts, or five or more, only the replica id is kept and the
                        // link is a database link; extra parts are ignored.
                        uri.DbReplicaId = uri.NotesIdParts[1];
                        linkFormat.LinkType = LotusNotesLinkType.DatabaseLink;

                    }

                   break;
               
               // StartsWithReplicaId and StartsWithDbName land here: part 0 is the replica id or
               // the database name, followed by optional view and document ids.
               default:

                 
                   // Example: ["0123456789ABCDEF","0","0"] sets both zero flags and gives a
                   // database link, while ["0123456789ABCDEF","V1","0"] gives a view link.
                   if (uri.NotesIdParts.Length == 3)
                   {
                       int viewIdZeroChkResult = GetZeroString(uri.NotesIdParts[1]);
                       int docIdZeroChkResult = GetZeroString(uri.NotesIdParts[2]);

                       if (uri.LinkType == ClientLinkType.StartsWithReplicaId || uri.LinkType == ClientLinkType.StartsWithSNRepId)
                       {
                           uri.DbReplicaId = uri.NotesIdParts[0];
                       }
                       else
                       {
                           uri.DatabaseName = uri.NotesIdParts[0];
                       }

                       uri.ViewId = uri.NotesIdParts[1];
                       uri.DocumentId = uri.NotesIdParts[2];

                       if (docIdZeroChkResult == 0)
                       {
                           uri.IsDocumentIdZero = true;
                           if (viewIdZeroChkResult == 0)
                           {
                               uri.IsViewIdZero = true;
                               linkFormat.LinkType = LotusNotesLinkType.DatabaseLink;
                           }
                           else
                           {
                               linkFormat.LinkType = LotusNotesLinkType.ViewLink;
                           }
                       }
                       else if (viewIdZeroChkResult == 0)
                       {
                           uri.IsViewIdZero = true;
                           if (docIdZeroChkResult == 0)
                           {
                               uri.IsDocumentIdZero = true;
                               linkFormat.LinkType = LotusNotesLinkType.DatabaseLink;
                           }
                           else
                           {
                               linkFormat.LinkType = LotusNotesLinkType.DocumentLink;
                           }
                       }
                       else
                       {
                           linkFormat.LinkType = LotusNotesLinkType.DocumentLink;
                       }
                   }
                    else if (uri.NotesIdParts.Length == 2)
                    {
                        // With two parts, part 1 is the view id, and the link is a view link
                        // unless that id is all zeros.
                        if (uri.LinkType == ClientLinkType.StartsWithReplicaId || uri.LinkType == ClientLinkType.StartsWithSNRepId)
                        {
                            uri.DbReplicaId = uri.NotesIdParts[0];
                        }
                        else
                        {
                            uri.DatabaseName = uri.NotesIdParts[0];
                        }
                        uri.ViewId = uri.NotesIdParts[1];

                        int viewIdZeroChkResult = GetZeroString(uri.NotesIdParts[1]);
                        if (viewIdZeroChkResult == 0)
                        {
                            uri.IsViewIdZero = true;
                            linkFormat.LinkType = LotusNotesLinkType.DatabaseLink;
                        }
                        else
                        {
                            linkFormat.LinkType = LotusNotesLinkType.ViewLink;
                        }
                    }
                    else
                    {
                        // With one part, or four or more, only part 0 is used and the link is a
                        // database link.
                        if (uri.LinkType == ClientLinkType.StartsWithReplicaId || uri.LinkType == ClientLinkType.StartsWithSNRepId)
                        {
                            uri.DbReplicaId = uri.NotesIdParts[0];
                        }
                        else
                        {
                            uri.DatabaseName = uri.NotesIdParts[0];
                        }
                        linkFormat.LinkType = LotusNotesLinkType.DatabaseLink;

                    }
                   break;
           }

           linkFormat.NotesUri = uri;
           return linkFormat;
       }

       #endregion
        #region Domino variant methods
        /// <summary>
        /// Query-string form of a Domino link. When none of dominoserver, dbpath, dbreplicaid,
        /// viewunid and documentunid is present, the URL is parsed by its path instead, which
        /// requires an absolute URI.
        /// </summary>
        public static LotusNotesLinkFormat DetermineDominoLinkFormat(string sourceUrl)
        {
            LotusNotesLinkFormat linkFormat = new LotusNotesLinkFormat();
            DominoUri uri = new DominoUri();
            var args = HttpUtility.ParseQueryString(sourceUrl.Substring(sourceUrl.IndexOf('?') + 1));
            string serverName = args["dominoserver"];
            string dbPath = args["dbpath"];
            string repId = args["dbreplicaid"];
            string viewid = args["viewunid"];
            string docId = args["documentunid"];

            if (serverName == null && dbPath == null && repId == null && viewid == null && docId == null)
            {
                return DetermineDominoLink2Format(sourceUrl);
            }
            if (!string.IsNullOrEmpty(dbPath))
            { 
                dbPath = dbPath.Replace("\\", "/");
            }


            linkFormat.ExporterFormattedLink = true;

                // LinkType is set to the path form whichever keys were present; the link kind
                // comes only from which of the view and document ids are non-null.
                uri.LinkType = DominoLinkType.StartsWithSNDBPath; //Just an assumption.
                uri.ServerName = serverName;
                uri.DatabaseName = dbPath;
                uri.DbReplicaId = repId;
                uri.ViewId = viewid;
                uri.DocumentId = docId;

                linkFormat.LinkType = FindDominoLNLinkType(uri);

            linkFormat.NotesUri = uri;
            return linkFormat;
        }


        private static LotusNotesLinkType FindDominoLNLinkType(DominoUri dominoUri)
        {
            // Tests for null only, so an empty id counts as present. A document id always gives a
            // document link, with or without a view id. A view id alone gives a view link, and
            // neither gives a database link even when only a server or replica id is known.
            if (dominoUri.ViewId == null && dominoUri.DocumentId == null)
            {
                return LotusNotesLinkType.DatabaseLink;
            }
            else if (dominoUri.ViewId == null && dominoUri.DocumentId != null)
            {
                return LotusNotesLinkType.DocumentLink;
            }
            else if (dominoUri.ViewId != null && dominoUri.DocumentId == null)
            {
                return LotusNotesLinkType.ViewLink;
            }
            else if (dominoUri.ViewId != null && dominoUri.DocumentId != null)
            {
                return LotusNotesLinkType.DocumentLink;
            }
            else
            {
                return LotusNotesLinkType.Unknown;
            }
        }

        


        /// <summary>
        /// Parse Lotus Notes Domino link format (2) into Notes URI for migration purposes.
        /// </summary>
        public static LotusNotesLinkFormat DetermineDominoLink2Format(string sourceUrl)
        {


            // ExporterFormattedLink false means FormatSourceUrl hands these links back unchanged.
            LotusNotesLinkFormat linkFormat = new LotusNotesLinkFormat
            {
                ExporterFormattedLink = false
            };

            DominoUri uri = new DominoUri();

            // new Uri throws UriFormatException for a relative or malformed string, so only
            // absolute URLs can be parsed here.
            Uri urlObj = new Uri(sourceUrl);

            // The host becomes the server name; Uri.Host does not include the port.
            uri.ServerName = urlObj.Host;


            int dbParamIndex = -1;
            for (int index = 0; index < urlObj.Segments.Length; index++)
            {
                if(urlObj.Segments[index].IndexOf(".nsf", StringComparison.OrdinalIgnoreCase) >= 0 || urlObj.Segments[index].IndexOf(".ntf", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    //Checking if this segment contains DB Path.
                    dbParamIndex = index;
                    break;
                }
            }

            // Index 0 is the "/" root, so a match is above zero; -1 means no .nsf or .ntf segment
            // was found, and the replica-id branch below is used.
            if (dbParamIndex > 0)
            {
                uri.LinkType = DominoLinkType.StartsWithSNDBPath;
                if (dbParamIndex >= 1)
                {
                    // Joins the segments up to the database one, skipping the root: the example
                    // gives "dir/a.nsf/", which becomes "dir/a.nsf" after the trim.
                    for (int db = 0; db <= dbParamIndex; db++)
                    {
                        if (string.Compare(urlObj.Segments[db], "/") != 0)
                        {
                            uri.DatabaseName += urlObj.Segments[db];
                        }
                    }
                    if (!string.IsNullOrEmpty(uri.DatabaseName))
                    {
                        uri.DatabaseName = uri.DatabaseName.TrimEnd('/');
                    }
                }
                if (dbParamIndex + 1 == urlObj.Segments.Length - 1)
                {
                    uri.ViewId = urlObj.Segments[dbParamIndex + 1];
                }
                // With two or more segments after it, the last is the document id and everything
                // in between is joined into the view id. Example: "V1/","x/","D1" gives ViewId
                // "V1/x" and DocumentId "D1" after trimming.
                if (dbParamIndex + 1 < urlObj.Segments.Length - 1)
                {
                    for (int vw = dbParamIndex + 1; vw <= urlObj.Segments.Length - 2; vw++)
                    {
                        uri.ViewId += urlObj.Segments[vw];
                    }
                    uri.DocumentId = urlObj.Segments[urlObj.Segments.Length - 1];
                }
            }
            else
            {
                // With no database file segment, the path is searched for a replica id instead.
                uri.LinkType = DominoLinkType.StartsWithSNRepId;

                int dbRepIdIndex = -1;
                for (int index = 0; index < urlObj.Segments.Length; index++)
                {
                    if (urlObj.Segments[index].Length != 1 && IsDbReplicaId(urlObj.Segments[index].TrimEnd('/')))
                    {
                        //Checking if this segment contains the DB replica id.
                        dbRepIdIndex = index;
                        break;
                    }
                }
                if (dbRepIdIndex > 0)
                {
                    uri.DbReplicaId = urlObj.Segments[dbRepIdIndex];
                }
                // View and document ids after the replica segment follow the same rules as in the
                // database branch.
                if (dbRepIdIndex + 1 == urlObj.Segments.Length - 1)
                {
                    uri.ViewId = urlObj.Segments[dbRepIdIndex + 1].TrimEnd('/');
                }
                if (dbRepIdIndex + 1 < urlObj.Segments.Length - 1)
                {
                    for (int vw = dbRepIdIndex + 1; vw <= urlObj.Segments.Length - 2; vw++)
                    {
                        uri.ViewId += urlObj.Segments[vw];
                    }
                    uri.DocumentId = urlObj.Segments[urlObj.Segments.Length - 1];
                }
            }

            // Segments carry a trailing slash, so each filled id is trimmed once here instead of
            // at every assignment.
            if (!string.IsNullOrEmpty(uri.DbReplicaId))
            {
                uri.DbReplicaId = uri.DbReplicaId.TrimEnd('/');
            }
            if (!string.IsNullOrEmpty(uri.ViewId))
            {
                uri.ViewId = uri.ViewId.TrimEnd('/');
            }
            if (!string.IsNullOrEmpty(uri.DocumentId))
            {
                uri.DocumentId = uri.DocumentId.TrimEnd('/');
            }

            // The kind depends only on which of ViewId and DocumentId ended up non-null.
            linkFormat.LinkType = FindDominoLNLinkType(uri);
            linkFormat.NotesUri = uri;
            return linkFormat;
        }



        #endregion

        #region Common methods

        private static int GetZeroString(string hex)
       {
           // Returns 0 for an all-zero id and -1 otherwise: "000" gives 0, while "" and "0A0" give
           // -1. A null id makes IsMatch throw.
           return ZeroStringRegex.IsMatch(hex) ? 0 : -1;
       }

       public static string FormatSourceUrl(string sourceUrl, LotusNotesLinkFormat linkFormat)
       {
           // Links parsed by their path are already in path form and are returned as given.
           if (!linkFormat.ExporterFormattedLink)
               return sourceUrl;

           // Client links are rebuilt from the replica id, never the database name, with one extra
           // segment for a view link and two for a document link. The casts require NotesUri to be
           // a ClientUri, which DetermineLinkType provides for client links.
           if (linkFormat.SourceType == LotusNotesSourceType.NotesClient)
           {
              
               if (linkFormat.LinkType == LotusNotesLinkType.DatabaseLink)
               {
                   // Notes:///repId
                   return string.Format("Notes:///{0}", ((ClientUri)linkFormat.NotesUri).DbReplicaId);
               }
               if (linkFormat.LinkType == LotusNotesLinkType.ViewLink)
               {
                   // Notes:///repid/viewid
                   return string.Format("Notes:///{0}/{1}", ((ClientUri)linkFormat.NotesUri).DbReplicaId, ((ClientUri)linkFormat.NotesUri).ViewId);
               }
               if (linkFormat.LinkType == LotusNotesLinkType.DocumentLink)
               {
                    // Notes:///repid/viewid/docid
                   return string.Format("Notes:///{0}/{1}/{2}", ((ClientUri)linkFormat.NotesUri).DbReplicaId,((ClientUri)linkFormat.NotesUri).ViewId, ((ClientUri)linkFormat.NotesUri).DocumentId);
               }

           }
           else if(linkFormat.SourceType == LotusNotesSourceType.NotesDomino)
           {
               if (linkFormat.LinkType == LotusNotesLinkType.DatabaseLink)
               {
                   //http://ServerName/DBPath
                   return string.Format("http://{0}/{1}", ((DominoUri)linkFormat.NotesUri).ServerName, ((DominoUri)linkFormat.NotesUri).DatabaseName);
               }
               if (linkFormat.LinkType == LotusNotesLinkType.ViewLink)
               {
                   //http://ServerName/DBPath/viewid
                   return string.Format("http://{0}/{1}/{2}", ((DominoUri)linkFormat.NotesUri).ServerName, ((DominoUri)linkFormat.NotesUri).DatabaseName, ((DominoUri)linkFormat.NotesUri).ViewId);
               }
               if (linkFormat.LinkType == LotusNotesLinkType.DocumentLink)
               {
                   //http://ServerName/DBPath/viewid/docid
                   return string.Format("http://{0}/{1}/{2}/{3}", ((DominoUri)linkFormat.NotesUri).ServerName, ((DominoUri)linkFormat.NotesUri).DatabaseName, ((DominoUri)linkFormat.NotesUri).ViewId, ((DominoUri)linkFormat.NotesUri).DocumentId);
               }
           }
           
           // Reached for an Unknown link type, which returns the input unchanged.
           return sourceUrl;
       }

       public static LotusNotesSourceType DetermineLotusNotesLinkSourceType(string sourceUrl)
       {
           // The prefix test ignores case, so "NOTES:" and "notes:" both count as client links;
           // every other string, including https URLs, is treated as Domino.
           if (sourceUrl.StartsWith("Notes:", StringComparison.InvariantCultureIgnoreCase))
               return LotusNotesSourceType.NotesClient;

           return LotusNotesSourceType.NotesDomino;
       }

       #region SN_Path
       /// <param name="dbNameIndex">index in notesIdParts containing DbPath</param>
        public static string GetDbPath(int dbNameIndex, string[] notesIdParts)
        {
            // An index past the end of the array returns null.
            if(dbNameIndex >= notesIdParts.Length) return null;

            // Starts at index 1 to leave out part 0, the server name: (2, ["SRV","mail","a.nsf"])
            // gives "mail/a.nsf", and an index of 0 gives an empty string.
            string dbPath = "";
            for(int index = 1;index <= dbNameIndex;index++)
            {
                dbPath += (notesIdParts[index] + "/");
            }

            dbPath = dbPath.TrimEnd('/');
            return dbPath;
        }

        #endregion

        #endregion

    }
}
