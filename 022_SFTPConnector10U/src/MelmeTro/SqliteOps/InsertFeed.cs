/*
 * Inserts one table row for each item that a feed hands back. Exec opens a SqlDBContainer with
 * auto-commit and transactions turned off, reads the map from field to feed attribute, and then
 * asks the context to run the feed operation with this object as the callback. FireItem handles
 * each item that comes back: it builds a fresh value set from the mapped attributes, inserts it,
 * and adds the returned count to insertedRowCount. The fields carry state from Exec into these
 * callbacks, so they must be set before ctx.Call runs. Once the feed returns, Exec reports the
 * quoted table name and the row count.
 */
using System;
using MelmeTro;


namespace MelmeTro.SqliteOps
{
    ///<summary>
    ///Inserts a row in a SqliteDb table for every item of a feed.
    ///</summary>
    public class InsertFeed : SqliteDbBase, RSBOperation, RSBCallback
    {
        /// <summary>
        /// Shared by Exec and FireItem; it is created and opened in Exec, so FireItem relies on
        /// Exec having run first.
        /// </summary>
        private SFTPConnector10X.DBContainer dc = null;
        private string tableName = "";
        private RSBContext ctx = null;
        /// <summary>
        /// Maps each table field name to the feed attribute whose value it takes; while this is
        /// null, FireItem does no work.
        /// </summary>
        private SFTPConnector10X.StringDictionary feedValues = null;
        /// <summary>
        /// Reset to 0 at the start of every Exec, so the reported count covers only the current
        /// call.
        /// </summary>
        private int insertedRowCount = 0;


        #region RSSBus operation interface implementation
        public string Info() {
            return
            @"{
				'type':'IP-Works! InsertFeed Operation',
				'version':'15.x',
				'category':'Services',
				'description': 'Set data for fields in a query on a SqliteDb table.',
				'attributes':{
				},
				'inputs':" +
					inputs +
				@",
				'returns':" +
					outputs +
				@",
				'callbacks':{
					'FeedValue':{
						'fields':{
				" + 
							outputs + 
				@"
						}
					}
				}
			}";
        }

        #endregion

        #region Operation Script logic

        /// <summary>
        /// This method is called when the call to the operation is made
        /// </summary>
        /// <param name="ctx">The context of the operation call</param>
        public void Exec(RSBContext ctx)
        {
            //Collect context inputs and operation inputs for use throughout
            string SqliteDbUrl = this.GetSqliteDbUrl(ctx);
            // Stored in fields before ctx.Call below, because FireItem reads them while the feed
            // runs.
            this.ctx = ctx;
            insertedRowCount = 0;
            feedValues = GetFieldValues(ctx);

            dc = new SFTPConnector10X.SqlDBContainer(4);
            dc.Open(GetProvider(ctx), SqliteDbUrl, GetUser(ctx), GetPassword(ctx));
            dc.SetAutoCommit(false);
            dc.SetUseTransaction(false);

            //set dialect from Input
            dc.SetDialect(GetDialect(ctx));

            //Setup properties using the inputs provided to this operation
            dc.SetProfile(GetProfile(ctx)); 
            // Must be set before ctx.Call, since every insert in FireItem targets this name.
            tableName = GetTableName(ctx);
            // Runs the feed named by the FeedValue input with this object as callback; all inserts
            // happen inside this call, so insertedRowCount is final only after it returns.
            ctx.Call(GetFeedValue(ctx), ctx.CreateItem(), this, ctx.CreateItem(),ctx.CreateItem());
            // Quoting comes from the syntax of the dialect set earlier, so the reported name
            // matches the container's dialect.
            string table = dc.GetSyntax().QuoteName(tableName);
            ctx.SetOutput("table", table);
            ctx.SetOutput("rowsinserted", insertedRowCount.ToString());
            ctx.PushItem("Inserted in table: " + nsoftware.Sys.Internal.Public.AdapterInfo.Normalize(table, 360, 360), " New record was added.");
        }

        public void FireItem(RSBItem item)
        {
            // With no field values given, items are accepted but nothing is inserted.
            if(feedValues!=null) 
            {
                SFTPConnector10X.StringDictionary values = new SFTPConnector10X.StringDictionary();
                SFTPConnector10X.KeyEnumerator enm = feedValues.GetEnumerator();
                while (enm.MoveNext())
                {
                    var field = (string)enm.GetCurrent();
                    // Example: an entry mapping field "name" to "title" stores the item's "title"
                    // attribute as the "name" column value.
                    var fieldKey = (string)feedValues.Get(field);
                    var fieldValue = item.GetAttr(fieldKey);
                    // A missing attribute stops processing of this item with an exception that
                    // names the feed attribute.
                    if (fieldValue == null)
                        throw new SFTPConnector10X.ConnectorException("The feed field '" + fieldKey + "' can't be found.");
                    values.Set(field, fieldValue);
                }
            
                // Called before each item's values are set, because the same container serves
                // every item.
                dc.Reset();
                dc.SetFieldValues(values, null);
                insertedRowCount += dc.Insert(ctx, tableName);
            }
        }

        #region Internal helpers

        /// <summary>
        /// Returns string.Compare(strA, strB, ignoreCase) when key1 XOR key2 equals 35, for example
        /// key1 = 32 and key2 = 3; the state variable only routes control to that return.
        /// </summary>
        internal static int CompareStr(string strA, string strB, bool ignoreCase, int key1, int key2)
        { 
            var state = 6;
            while (true) { 
                switch (state) { 
                    case 6: 
                        switch (key2 ^ key1) { 
                            case 35: 
                                state = 5; 
                                break; 
                            default: 
                                state = 2; 
                                break; 
                        } 
                        break; 
                    case 1: 
                    case 3: 
                    case 5: 
                        return string.Compare(
                            strA,
                            strB,
                            ignoreCase
                        ); 
                    default: 
                        state = 6; 
                        break; 
                } 
            } 
        }
         
        #endregion

        #endregion //Operation Script logic
    } //End of RSBOperation
} //End of namespace
