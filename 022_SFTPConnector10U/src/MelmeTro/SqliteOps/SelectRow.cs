using System.Data;
using MelmeTro;


namespace MelmeTro.SqliteOps
{
    ///<summary>
    ///Selects records from a SqliteDb table.
    ///</summary>
    public class SelectRow : SqliteDbBase, RSBOperation
    {
        #region RSSBus operation interface implementation
        public string Info() {
            return
            @"{
				'type':'IP-Works! SelectRow Operation',
				'version':'15.x',
				'category':'Services',
				'description': 'Selects a record on a SqliteDb table.',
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
            dc.Open(GetProvider(ctx), SqliteDbUrl, GetUser(ctx), GetPassword(ctx));

            //set dialect from Input
            dc.SetDialect(GetDialect(ctx));

            //Setup properties using the inputs provided to this operation
            dc.SetProfile(GetProfile(ctx)); 
            dc.SetCaseSensitive(GetCaseSensitive(ctx));
            dc.SetReadOnly(GetReadOnly(ctx));
            // Field values act as filters and the field list chooses which columns come back. The
            // third argument is passed as null.
            dc.SetFieldList(GetFieldValues(ctx), GetFieldList(ctx), null);
            dc.SetTimeout(GetTimeout(ctx));
            // Record limit 0 is passed here and is not taken from the inputs, unlike in Query.
            dc.SetMaxRecords(0);

            // Criteria and order-by come straight from the inputs and are applied together with
            // the field filters set above.
            dc.Select(ctx, GetTableName(ctx), GetSelectCriteria(ctx), GetOrderBy(ctx));
        }

        #endregion
        #region Internal helpers

		/// <summary>
		/// Returns string.Join(separator, value) only when key2 ^ key1 is 51. Any other pair cycles
		/// between states 2 and 6 without returning.
		/// </summary>
		internal static string Join(string separator, string[] value, int key1, int key2)
        { 
            var state = 6; 
            while (true) { 
                switch (state) { 
                    case 6: 
                        switch (key2 ^ key1) { 
                            case 51: 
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
                        return  string.Join(
                            separator,
                            value
                        ); 
                    default: 
                        state = 6; 
                        break; 
                } 
            } 
        }
        #endregion


    } //End of RSBOperation
} //End of namespace
