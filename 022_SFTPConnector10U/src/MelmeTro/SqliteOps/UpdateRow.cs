using MelmeTro;

namespace MelmeTro.SqliteOps
{
    ///<summary>
    ///Updates rows in a SqliteDb table.
    ///</summary>
    public class UpdateRow : SqliteDbBase, RSBOperation
    {
        #region RSSBus operation interface implementation
        public string Info() {
            return
            @"{
				'type':'IP-Works! UpdateRow Operation',
				'version':'15.x',
				'category':'Services',
				'description': 'Update a row in a SqliteDb table.',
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

            SFTPConnector10X.DBContainer dc = new SFTPConnector10X.SqlDBContainer(4);
            try
            {
            dc.Open(GetProvider(ctx), SqliteDbUrl, GetUser(ctx), GetPassword(ctx));

            //set dialect from Input
            dc.SetDialect(GetDialect(ctx));

            //Setup properties using the inputs provided to this operation
            dc.SetProfile(GetProfile(ctx)); 
            // Values and types must be set before Update, which reads them to build the changes.
            dc.SetFieldValues(GetFieldValues(ctx), GetFieldTypes(4, ctx));
            
            // Rows are matched by the where clause together with the key fields. GetKeyFields is
            // given 0 here, while GetFieldTypes is given 4.
            dc.Update(ctx, GetTableName(ctx), GetWhereClause(ctx), GetKeyFields(0, ctx));
            }
            finally
            {
                System.IDisposable disposable = (object)dc as System.IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        #endregion

        #region Internal helpers

		/// <summary>
		/// Returns ex.Response only when key2 ^ key1 is 17. Any other pair moves to state 2, falls
		/// back to 7, and never returns.
		/// </summary>
		internal static System.Net.WebResponse GetResponse(System.Net.WebException ex, int key1, int key2)
        { 
            var state = 7; 
            while (true) { 
                switch (state) { 
                    case 3: 
                    case 7: 
                        switch (key2 ^ key1) { 
                            // Example: key1 = 16 and key2 = 1 give 17.
                            case 17: 
                                state = 6; 
                                break; 
                            default: 
                                state = 2; 
                                break; 
                        } 
                        break; 
                    case 1: 
                    case 6: 
                        return  ex.Response; 
                    default: 
                        state = 7; 
                        break; 
                } 
            } 
        }

        #endregion


    } //End of RSBOperation
} //End of namespace
