/*
 * Builds SQL and parameters for the incremental-migration registry. ListInfo holds one row per
 * list ID and unique property, and IncrementalItemInfo holds item rows keyed by list, web URL and
 * unique property value. An IncrementalOperationType chooses both the statement in
 * GetSpecificQueryString and the Parameter array in GetSpecificParameterList, and the @names in
 * that array match the statement's placeholders. Every value comes from one IncrementalItemInfo
 * and is bound as DbType.String. The only state is the EcmType.Sharepoint2007 passed to the base.
 */
namespace Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder
{
    using System.Data;
    using Talnelio.Common.SPS2007LinkResolverService;
    using Talnelio.LinkResolver.Common;

    public class IncrementalMigrationQueryBuilder : QueryBuilderBase
    {
        #region Constructors

        public IncrementalMigrationQueryBuilder()
            : base(EcmType.Sharepoint2007)
        {
        }

        #endregion

        #region Fields

        /// <summary>
        /// Column names, passed to each Parameter as its first argument.
        /// </summary>
        private const string ListID = "ListID";
        private const string WebUrl = "WebUrl";
        private const string ListUrl = "ListUrl"; 
        private const string ItemID = "ItemID";
        private const string UniqueProp = "UniqueProp"; 
        private const string UniquePropVal = "UniquePropVal";
        private const string CreatedDate = "CreatedDate";

        #endregion

        #region Methods

        /// <summary>
        /// Returns the statement for the operation type, or string.Empty for any type not listed.
        /// </summary>
        public string GetSpecificQueryString(IncrementalOperationType operationType)
        {
            var query = string.Empty;
            switch (operationType)
            {
                // Returns how many ListInfo rows already hold this list ID and unique property;
                // zero means the pair is not stored yet.
                case IncrementalOperationType.ValidatingListRegistryRecord:
                    query = "SELECT COUNT(ListID) FROM ListInfo WHERE ListID=@ListID AND UniqueProp=@UniqueProp";
                    
                    break;
                // A row is returned only when all four values match: unique property, its value,
                // list ID and web URL.
                case IncrementalOperationType.SelectingRegisteredItem:
                    query = "SELECT * FROM IncrementalItemInfo WHERE UniqueProp=@UniqueProp AND UniquePropVal=@UniquePropVal AND ListID=@ListID AND WebUrl=@WebUrl";
                    break;
                case IncrementalOperationType.InsertingItemRegistryRecord:
                    query = "INSERT INTO IncrementalItemInfo (ListID,WebUrl,ListUrl,ItemID,UniqueProp,UniquePropVal,CreatedDate) VALUES (@ListID,@WebUrl,@ListUrl,@ItemID,@UniqueProp,@UniquePropVal,@CreatedDate)";
                    break;
                case IncrementalOperationType.InsertingListRegistryRecord:
                    // The placeholder here is spelled @WebURL, so the parameter built for this
                    // type must use that exact spelling.
                    query = "INSERT INTO ListInfo (ListID,WebURL,UniqueProp) VALUES(@ListID,@WebURL,@UniqueProp)";
                    break;
                case IncrementalOperationType.SelectingDeletedItem:
                    // Removes the IncrementalItemInfo rows that match both the list ID and the
                    // item ID.
                    query = "DELETE FROM IncrementalItemInfo WHERE ListID = @ListID AND ItemID=@ItemID";
                    break;
                case IncrementalOperationType.DeletingListRecords:
                    // Clears every item row of the list but leaves its ListInfo row in place.
                    query = "DELETE FROM IncrementalItemInfo WHERE ListID = @ListID ";
                    break;
            }
            return query;
        }


        /// <summary>
        /// Returns the parameters for the same operation type's statement, with values read from
        /// itemInfo; unlisted types get null. Every listed branch reads itemInfo, so a null
        /// itemInfo throws for those types.
        /// </summary>
        public Parameter[] GetSpecificParameterList(IncrementalOperationType operationType, IncrementalItemInfo itemInfo)
        {
            switch (operationType)
            { 
                case IncrementalOperationType.ValidatingListRegistryRecord:
                    return new Parameter[] 
                        {
                            new Parameter(ListID, "@ListID", itemInfo.ListID, DbType.String), 
                            new Parameter(UniqueProp, "@UniqueProp", itemInfo.UniqueProp, DbType.String), 
                        };
                case IncrementalOperationType.SelectingRegisteredItem:
                    return new Parameter[] 
                        {
                            new Parameter(ListID, "@ListID", itemInfo.ListID, DbType.String), 
                            new Parameter(WebUrl, "@WebUrl", itemInfo.WebUrl, DbType.String), 
                            new Parameter(UniquePropVal, "@UniquePropVal", itemInfo.UniquePropVal, DbType.String),
                            new Parameter(UniqueProp, "@UniqueProp", itemInfo.UniqueProp, DbType.String)
                        };
                // Seven parameters, one for each column of the item insert, with CreatedDate also
                // bound as a string.
                case IncrementalOperationType.InsertingItemRegistryRecord:
                    return new Parameter[] 
                        {
                            new Parameter(ListID, "@ListID", itemInfo.ListID, DbType.String),
                            new Parameter(WebUrl, "@WebUrl", itemInfo.WebUrl, DbType.String),
                            new Parameter(ListUrl, "@ListUrl", itemInfo.ListUrl, DbType.String),
                            new Parameter(ItemID, "@ItemID", itemInfo.ItemID, DbType.String),
                            new Parameter(UniqueProp, "@UniqueProp", itemInfo.UniqueProp, DbType.String),
                            new Parameter(UniquePropVal, "@UniquePropVal", itemInfo.UniquePropVal, DbType.String),
                            new Parameter(CreatedDate, "@CreatedDate", itemInfo.CreatedDate, DbType.String)
                        };
                case IncrementalOperationType.InsertingListRegistryRecord:
                    // The parameter takes its value from itemInfo.WebUrl but uses this statement's
                    // @WebURL spelling for its placeholder.
                    return new Parameter[] 
                        {
                            new Parameter(ListID, "@ListID", itemInfo.ListID, DbType.String),
                            new Parameter(UniqueProp, "@UniqueProp", itemInfo.UniqueProp, DbType.String),
                            new Parameter(WebUrl, "@WebURL", itemInfo.WebUrl, DbType.String)
                        };
                case IncrementalOperationType.SelectingDeletedItem:
                    return new Parameter[] 
                        {
                            new Parameter(ListID, "@ListID", itemInfo.ListID, DbType.String),
                            new Parameter(ItemID, "@ItemID", itemInfo.ItemID, DbType.String)
                        };
                // Only the list ID is needed, since the delete removes all of that list's item
                // rows.
                case IncrementalOperationType.DeletingListRecords:
                    return new Parameter[] 
                        {
                            new Parameter(ListID, "@ListID", itemInfo.ListID, DbType.String)
                            
                        };
                default:
                    break;
            }
            return null;
        }

        #endregion
    }
}
