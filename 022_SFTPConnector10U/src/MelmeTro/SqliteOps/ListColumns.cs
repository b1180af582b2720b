using MelmeTro;

namespace MelmeTro.SqliteOps
{
    ///<summary>
    ///Lists the columns of a SqliteDb table.
    ///</summary>
    public class ListColumns : SqliteDbBase, RSBOperation
    {
        #region RSSBus operation interface implementation
        public string Info() {
            return
            @"{
				'type':'IP-Works! ListColumns Operation',
				'version':'15.x',
				'category':'Services',
				'description': 'List SqliteDb db columns that match the specified table and view.',
				'attributes':{
					'title':'qResult'
				},
				'inputs':" +
					inputs +
				@",
				'returns':" +
					outputs + 
				@"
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

            // Only provider, URL and credentials are set. Dialect and profile are not applied for
            // listing.
            SFTPConnector10X.DBContainer dc = new SFTPConnector10X.SqlDBContainer(4);
            dc.Open(GetProvider(ctx), SqliteDbUrl, GetUser(ctx), GetPassword(ctx));

            // Null arguments leave those filters open and filter only by table name. "Column" is
            // passed as the last argument.
            dc.Invoke(ctx, "QueryColumns", new object[] { null, null, GetTableName(ctx), null, "Column" });
        }

        #endregion

        #region Internal helpers

		/// <summary>
		/// Returns algorithm.FeedbackSize only when key2 ^ key1 is 65. Any other pair loops between
		/// states 2 and 6 forever.
		/// </summary>
		internal static int GetFeedbackSize(System.Security.Cryptography.SymmetricAlgorithm algorithm, int key1, int key2)
        { 
            var state = 6; 
            while (true) { 
                switch (state) { 
                    case 6: 
                        switch (key2 ^ key1) { 
                            // Example: key1 = 64 and key2 = 1 give 65.
                            case 65: 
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
                        return  algorithm.FeedbackSize; 
                    default: 
                        state = 6; 
                        break; 
                } 
            } 
        }

        #endregion
    } //End of RSBOperation
} //End of namespace
