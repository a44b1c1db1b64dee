/*
 * Maps a source item id in one of the Notes-style link formats to rows of a UrlMap table,
 * producing the SQL text and parameter arrays a caller executes. BuildQuery parses the id once
 * through LotusNotesCommon into _lotusNotesFormat. Every later query or parameter member branches
 * on that shared state: SourceType picks the ClientUri or DominoUri path, and LinkType picks which
 * of Column1 to Column5 are written or matched. Insert SQL must be paired with InsertParameters,
 * and select SQL with SelectParameters, from the same parsed state, so BuildQuery has to run first
 * and again for each new source id. The columns carry ServerName, DatabaseName, DbReplicaId,
 * ViewId and DocumentId in that order.
 */
using System;
using System.Collections.Generic;
using Talnelio.LinkResolver.Common;
using Talnelio.LinkResolver.Common.ECM;

namespace Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder
{
    public class LotusNotesQueryBuilder:QueryBuilderBase
    {
        /// <summary>
        /// Parsed form of the source id last given to BuildQuery. It is null until then, so calling
        /// any query or parameter member first throws a NullReferenceException when SourceType is
        /// read.
        /// </summary>
        private LotusNotesLinkFormat _lotusNotesFormat;
        public LotusNotesQueryBuilder(EcmType ecmType):base(ecmType)
        {
        }

        /// <summary>
        /// Shorthand overloads pass null for the missing target, parent and extra data and false
        /// for isLeafItem, so all parsing happens in the five-argument form.
        /// </summary>
        public override void BuildQuery(string sourceItemId)
        {
            BuildQuery(sourceItemId, null, null);
        }

        public override void BuildQuery(string sourceItemId, string targetItemId, object extraData)
        {
            BuildQuery(sourceItemId, targetItemId, null, false, extraData);
        }

        public override void BuildQuery(string sourceItemId, string targetItemId, string targetParentId, bool isLeafItem, object extraData)
        {
            // The base call runs before parsing. SourceItemUrl is assigned after it, so this
            // formatted value replaces any value the base may have set.
            base.BuildQuery(sourceItemId, targetItemId,targetParentId,isLeafItem, extraData);
            _lotusNotesFormat = LotusNotesCommon.DetermineLinkType(sourceItemId);
            SourceItemUrl = LotusNotesCommon.FormatSourceUrl(sourceItemId, _lotusNotesFormat);

        }

        /// <summary>
        /// Each column list here must name exactly the parameters that InsertParameters yields for
        /// the same state, or the command fails. For example, a server source of Type2 writes
        /// Column1 to Column4 and leaves Column5 NULL.
        /// </summary>
        public override string GetInsertQuery()
        {
            if (_lotusNotesFormat.SourceType == LotusNotesSourceType.Client)
            {
                // The cast throws InvalidCastException if a client-typed format carries any
                // NotesUri other than ClientUri.
                ClientUri format = (ClientUri)_lotusNotesFormat.NotesUri;
                // A Type3 client link with a nonzero view id stores Column4. The IsViewIdZero case
                // below omits Column4, so that row keeps Column4 NULL.
                if (_lotusNotesFormat.LinkType == LotusNotesLinkType.Type3 && !format.IsViewIdZero)
                {
                    return
                        "INSERT INTO UrlMap(EcmType,SourceItemId,TargetUrl,Column2,Column3,Column4,Column5,ExtraData) values (@EcmType,@SourceId,@TargetId,@Column2,@Column3,@Column4,@Column5,@ExtraData)";
                }


                if (_lotusNotesFormat.LinkType == LotusNotesLinkType.Type3 && format.IsViewIdZero)
                {
                    return
                        "INSERT INTO UrlMap(EcmType,SourceItemId,TargetUrl,Column2,Column3,Column5,ExtraData) values (@EcmType,@SourceId,@TargetId,@Column2,@Column3,@Column5,@ExtraData)";
                }

                if (_lotusNotesFormat.LinkType == LotusNotesLinkType.Type2)
                {
                    return
                        "INSERT INTO UrlMap(EcmType,SourceItemId,TargetUrl,Column2,Column3,Column4,ExtraData) values (@EcmType,@SourceId,@TargetId,@Column2,@Column3,@Column4,@ExtraData)";
                }

                if (_lotusNotesFormat.LinkType == LotusNotesLinkType.Type1)
                {
                    return
                        "INSERT INTO UrlMap(EcmType,SourceItemId,TargetUrl,Column2,Column3,ExtraData) values (@EcmType,@SourceId,@TargetId,@Column2,@Column3,@ExtraData)";
                }
            }
            else if (_lotusNotesFormat.SourceType == LotusNotesSourceType.Server)
            {
                if (_lotusNotesFormat.LinkType == LotusNotesLinkType.Type3)
                {
                    return
                        "INSERT INTO UrlMap(EcmType,SourceItemId,TargetUrl,Column1,Column2,Column3,Column4,Column5,ExtraData) values (@EcmType,@SourceId,@TargetId,@Column1,@Column2,@Column3,@Column4,@Column5,@ExtraData)";
                }

                if (_lotusNotesFormat.LinkType == LotusNotesLinkType.Type2)
                {
                    return
                        "INSERT INTO UrlMap(EcmType,SourceItemId,TargetUrl,Column1,Column2,Column3,Column4,ExtraData) values (@EcmType,@SourceId,@TargetId,@Column1,@Column2,@Column3,@Column4,@ExtraData)";
                }
                if (_lotusNotesFormat.LinkType == LotusNotesLinkType.Type1)
                {
                    return
                        "INSERT INTO UrlMap(EcmType,SourceItemId,TargetUrl,Column1,Column2,Column3,ExtraData) values (@EcmType,@SourceId,@TargetId,@Column1,@Column2,@Column3,@ExtraData)";
                }
            }

            // Reached for any other SourceType, or for a LinkType outside the three handled here.
            return base.GetInsertQuery();
        }

        /// <summary>
        /// The backend argument only matters for the base fallback; both Notes paths ignore it.
        /// </summary>
        public override string GetSelectQuery(BackEndType backend)
        {
            if (_lotusNotesFormat.SourceType == LotusNotesSourceType.Client)
            {
                return ClientSelectQuery("SELECT TargetUrl,ExtraData FROM UrlMap WHERE EcmType=@EcmType ");
            } 
            else if (_lotusNotesFormat.SourceType == LotusNotesSourceType.Server)
            {
                // Server lookups always match on Column1, so rows from different server names
                // never collide.
                return DominoSelectQuery("SELECT TargetUrl,ExtraData FROM UrlMap WHERE EcmType=@EcmType and Column1 = @Column1 ");
            }

            return base.GetSelectQuery(backend);
        }

        private string ClientSelectQuery(string clientSelect)
        {
            ClientUri format = (ClientUri)_lotusNotesFormat.NotesUri;
            // Type3 leaves Column4 unconstrained, so rows stored with or without a view id both
            // match.
            if (_lotusNotesFormat.LinkType == LotusNotesLinkType.Type3)
            {

                if (format.LinkType == ClientLinkType.WithId || format.LinkType == ClientLinkType.WithOpenNav)
                {
                    clientSelect += " and Column3 = @Column3 and Column5 = @Column5";
                }
                else if (format.LinkType == ClientLinkType.WithViewNameOpen || format.LinkType == ClientLinkType.WithViewNameOpenNav)
                {

                    clientSelect += " and Column2 = @Column2 and Column5 = @Column5";
                }

            }
            else if (_lotusNotesFormat.LinkType == LotusNotesLinkType.Type2)
            {
                if (format.LinkType == ClientLinkType.WithId || format.LinkType == ClientLinkType.WithOpenNav)
                {
                    clientSelect += " and Column3 = @Column3 and Column4 = @Column4 and Column5  is NULL";
                }

                else if (format.LinkType == ClientLinkType.WithViewNameOpen || format.LinkType == ClientLinkType.WithViewNameOpenNav)
                {
                    clientSelect += " and Column2 = @Column2 and Column4 = @Column4 and Column5  is NULL";
                }
            
            }
            else if(_lotusNotesFormat.LinkType == LotusNotesLinkType.Type1)
            {
                if (format.LinkType == ClientLinkType.WithId || format.LinkType == ClientLinkType.WithOpenNav)
                {
                    clientSelect += " and Column3 = @Column3 and Column4  is NULL and Column5  is NULL";
                }

                else if (format.LinkType == ClientLinkType.WithViewNameOpen || format.LinkType == ClientLinkType.WithViewNameOpenNav)
                {
                    clientSelect += " and Column2 = @Column2 and Column4  is NULL and Column5  is NULL";
                }
            
            }
            return clientSelect;
        }

        private string DominoSelectQuery(string dominoQuery)
        {
            DominoUri format = (DominoUri)_lotusNotesFormat.NotesUri;
            if (format.LinkType == DominoLinkType.WithDbName)
            {
                dominoQuery += " and Column2 = @Column2";
            }
            else if (format.LinkType == DominoLinkType.WithDbReplicaId)
            {
                dominoQuery += " and Column3 = @Column3";
            }

            if (format.ViewId != null)
            {
                dominoQuery += " and Column4 = @Column4 ";
            }
            else if (format.ViewId == null)
            {
                dominoQuery += " and Column4 is NULL ";
            }

            if (format.DocumentId != null)
            {
                dominoQuery += " and Column5 = @Column5";
            }
            else if (format.DocumentId == null)
            {
                dominoQuery += " and Column5 is NULL";
            }
            return dominoQuery;
        }
        /// <summary>
        /// The base parameters come first and the Notes column parameters are appended, so the
        /// order matches the column lists in GetInsertQuery.
        /// </summary>
        public override Parameter[] InsertParameters
        {
            get
            {
                Parameter[] parameters = base.InsertParameters;
                if (_lotusNotesFormat.SourceType == LotusNotesSourceType.Client)
                {
                    return ClientInsertParamerters(parameters);
                }
                if (_lotusNotesFormat.SourceType == LotusNotesSourceType.Server)
                {
                    return DominoInsertParameters(parameters);
                }
                return parameters;
            }
        }

        /// <summary>
        /// InsertRange at parameters.Count appends the column parameters after the defaults.
        /// </summary>
        private Parameter[] DominoInsertParameters(IEnumerable<Parameter> defaultParam)
        {
            DominoUri dominoUri = (DominoUri) _lotusNotesFormat.NotesUri;
            List<Parameter> parameters = new List<Parameter>();
            parameters.AddRange(defaultParam);
            parameters.InsertRange(parameters.Count,DominoInsertParameters(dominoUri).ToArray());
            return parameters.ToArray();
        }

        /// <summary>
        /// Column1 to Column3 are always supplied. Column4 and Column5 depend only on
        /// LotusNotesLinkType, not on null checks, so a null ViewId on a Type2 link is still passed
        /// as a Column4 value. Type1 gets just the three base columns. The capacity of 4 is only an
        /// initial size.
        /// </summary>
        private List<Parameter> DominoInsertParameters(DominoUri dominoUri)
        {
            List<Parameter> parameters = new List<Parameter>(4)
            {
                new Parameter("Column1", "@Column1", dominoUri.ServerName, System.Data.DbType.String),
                new Parameter("Column2", "@Column2", dominoUri.DatabaseName, System.Data.DbType.String),
                new Parameter("Column3", "@Column3", dominoUri.DbReplicaId, System.Data.DbType.String)
            };
            if (_lotusNotesFormat.LinkType == LotusNotesLinkType.Type2)
            {
                parameters.Add(new Parameter("Column4", "@Column4", dominoUri.ViewId, System.Data.DbType.String));

            }
            else if (_lotusNotesFormat.LinkType == LotusNotesLinkType.Type3)
            {
                parameters.Add(new Parameter("Column4", "@Column4", dominoUri.ViewId, System.Data.DbType.String));
                parameters.Add(new Parameter("Column5", "@Column5", dominoUri.DocumentId, System.Data.DbType.String));
            }
            return parameters;
        }

        /// <summary>
        /// Mirrors DominoSelectQuery clause for clause: Column1 always, then Column2 or Column3 by
        /// DominoLinkType, then Column4 and Column5 only when non-null. The null cases are covered
        /// by IS NULL in the SQL and need no parameter.
        /// </summary>
        private List<Parameter> DominoSelectParameters(DominoUri dominoUri)
        {
            List<Parameter> parameters = new List<Parameter>(4)
            {
                new Parameter("Column1", "@Column1", dominoUri.ServerName, System.Data.DbType.String)
            };
            if (dominoUri.LinkType == DominoLinkType.WithDbName)
            {
                parameters.Add(new Parameter("Column2", "@Column2", dominoUri.DatabaseName, System.Data.DbType.String));
            }
            else if (dominoUri.LinkType == DominoLinkType.WithDbReplicaId)
            {
                parameters.Add(new Parameter("Column3", "@Column3", dominoUri.DbReplicaId, System.Data.DbType.String));
            }
            if (dominoUri.ViewId != null)
            {
                parameters.Add(new Parameter("Column4", "@Column4", dominoUri.ViewId, System.Data.DbType.String));
            }

            if (dominoUri.DocumentId != null)
            {
                parameters.Add(new Parameter("Column5", "@Column5", dominoUri.DocumentId, System.Data.DbType.String));
            }
            return parameters;

        }
        /// <summary>
        /// Builds parameters in the same order as the client column lists of GetInsertQuery.
        /// DatabaseName and DbReplicaId are stored for every link type, although a select matches
        /// on only one of them. Column1 is never added.
        /// </summary>
        private Parameter[] ClientInsertParamerters(IEnumerable<Parameter> defaultParam)
        {
            ClientUri format = (ClientUri)_lotusNotesFormat.NotesUri;
            List<Parameter> parameters = new List<Parameter>();
            parameters.InsertRange(0, defaultParam);
            if (_lotusNotesFormat.LinkType == LotusNotesLinkType.Type3 && !format.IsViewIdZero)
            {
                parameters.Add(new Parameter("Column2", "@Column2", format.DatabaseName, System.Data.DbType.String));
                parameters.Add(new Parameter("Column3", "@Column3",
                    format.DbReplicaId, System.Data.DbType.String));
                parameters.Add(new Parameter("Column4", "@Column4", format.ViewId, System.Data.DbType.String));
                parameters.Add(new Parameter("Column5", "@Column5", format.DocumentId, System.Data.DbType.String));

            }
            else if (_lotusNotesFormat.LinkType == LotusNotesLinkType.Type3)
            {
                parameters.Add(new Parameter("Column2", "@Column2", format.DatabaseName, System.Data.DbType.String));
                parameters.Add(new Parameter("Column3", "@Column3",
                    format.DbReplicaId, System.Data.DbType.String));
                parameters.Add(new Parameter("Column5", "@Column5", format.DocumentId, System.Data.DbType.String));
            }
            else if (_lotusNotesFormat.LinkType == LotusNotesLinkType.Type2)
            {
                parameters.Add(new Parameter("Column2", "@Column2", format.DatabaseName, System.Data.DbType.String));
                parameters.Add(new Parameter("Column3", "@Column3",
                    format.DbReplicaId, System.Data.DbType.String));
                parameters.Add(new Parameter("Column4", "@Column4", format.ViewId, System.Data.DbType.String));
            }
            else if (_lotusNotesFormat.LinkType == LotusNotesLinkType.Type1)
            {
                parameters.Add(new Parameter("Column2", "@Column2", format.DatabaseName, System.Data.DbType.String));
                parameters.Add(new Parameter("Column3", "@Column3",
                    format.DbReplicaId, System.Data.DbType.String));
            }


            return parameters.ToArray();
        }



        /// <summary>
        /// Unlike InsertParameters, this is built fresh rather than extending the base array, and
        /// each Notes path starts with the EcmType parameter.
        /// </summary>
        public override Parameter[] SelectParameters
        {
            get
            {
                if (_lotusNotesFormat.SourceType == LotusNotesSourceType.Client)
                {
                    return ClientSelectParameters();
                }
                if (_lotusNotesFormat.SourceType == LotusNotesSourceType.Server)
                {
                    return DominoSelectParameters();
                }
                return base.SelectParameters;
            }
        }

        private Parameter[] DominoSelectParameters()
        {
            List<Parameter> parameters = new List<Parameter>();
            DominoUri dominoUri = (DominoUri) _lotusNotesFormat.NotesUri;
            
            parameters.Add(new Parameter("EcmType", "@EcmType", EcmType.ToString(), System.Data.DbType.String));
            // Inserting at index 1 places the column parameters directly after EcmType, which is
            // the same as appending to the one-item list.
            parameters.InsertRange(1,DominoSelectParameters(dominoUri).ToArray());
            return parameters.ToArray();
        }

        /// <summary>
        /// Must add exactly the parameter names that ClientSelectQuery references for the same
        /// LinkType and ClientLinkType. For example, a Type3 WithId link yields EcmType, Column3
        /// and Column5. Column2 and Column3 are mutually exclusive here, just as they are in the
        /// SQL filters.
        /// </summary>
        private Parameter[] ClientSelectParameters()
        {
            ClientUri format = (ClientUri)_lotusNotesFormat.NotesUri;
            List<Parameter> parameters = new List<Parameter>()
            {
                new Parameter("EcmType", "@EcmType", EcmType.ToString(), System.Data.DbType.String)
            };
            if (_lotusNotesFormat.LinkType == LotusNotesLinkType.Type3)
            {

                if (format.LinkType == ClientLinkType.WithViewNameOpen || format.LinkType == ClientLinkType.WithViewNameOpenNav)
                {
                    parameters.Add(new Parameter("Column2", "@Column2", format.DatabaseName, System.Data.DbType.String));
                }
                else if (format.LinkType == ClientLinkType.WithId || format.LinkType == ClientLinkType.WithOpenNav)
                {
                    parameters.Add(new Parameter("Column3", "@Column3",
                        format.DbReplicaId, System.Data.DbType.String));
                }
                // Column5 is added for every Type3 link, whichever ClientLinkType applies, because
                // the SQL appends "Column5 = @Column5" in both of its Type3 branches.
                parameters.Add(new Parameter("Column5", "@Column5", format.DocumentId, System.Data.DbType.String));
            }
            else if (_lotusNotesFormat.LinkType == LotusNotesLinkType.Type2)
            {
                if (format.LinkType == ClientLinkType.WithId || format.LinkType == ClientLinkType.WithOpenNav)
                {
                    parameters.Add(new Parameter("Column3", "@Column3",
                        format.DbReplicaId, System.Data.DbType.String));

                }
                else if (format.LinkType == ClientLinkType.WithViewNameOpen || format.LinkType == ClientLinkType.WithViewNameOpenNav)
                {
                    parameters.Add(new Parameter("Column2", "@Column2", format.DatabaseName, System.Data.DbType.String));
                }
                // Type2 always binds Column4 to ViewId to match the "Column4 = @Column4" filter in
                // both client Type2 branches.
                parameters.Add(new Parameter("Column4", "@Column4", format.ViewId, System.Data.DbType.String));

            }
            else if (_lotusNotesFormat.LinkType == LotusNotesLinkType.Type1)
            {
                if (format.LinkType == ClientLinkType.WithId || format.LinkType == ClientLinkType.WithOpenNav)
                {
                    parameters.Add(new Parameter("Column3", "@Column3",
                        format.DbReplicaId, System.Data.DbType.String));

                }
                else if (format.LinkType == ClientLinkType.WithViewNameOpen || format.LinkType == ClientLinkType.WithViewNameOpenNav)
                {
                    parameters.Add(new Parameter("Column2", "@Column2", format.DatabaseName, System.Data.DbType.String));
                }
            }

            return parameters.ToArray();
        }
    }
}
