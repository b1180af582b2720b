using MelmeTro;


namespace MelmeTro.SqliteOps
{
    ///<summary>
    ///Lists the views of a SqliteDb database.
    ///</summary>
    public class ListViews : SqliteDbBase, RSBOperation
    {
        #region RSSBus operation interface implementation
        public string Info() {
            return
            @"{
				'type':'IP-Works! ListTables Operation',
				'version':'15.x',
				'category':'Services',
				'description': 'List SqliteDb db tables that are available.',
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

            // Connection settings only, as in ListTables.
            SFTPConnector10X.DBContainer dc = new SFTPConnector10X.SqlDBContainer(4);
            dc.Open(GetProvider(ctx), SqliteDbUrl, GetUser(ctx), GetPassword(ctx));

            // Same call shape as ListTables, but the {"VIEW"} filter lists views only, and "View"
            // is passed as the last argument.
            dc.Invoke(ctx, "QueryViews", new object[] { null, null, null, new string[]{"VIEW"}, "View" });
        }
        #endregion
    } //End of RSBOperation
} //End of namespace
