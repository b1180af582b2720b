/*
 * Runs a query supplied by the caller with bound parameters. Exec opens a SqlDBContainer, sets the
 * dialect, case sensitivity, read-only mode, record limit and timeout, and then binds each
 * parameter value before it calls Query. Names and values are positional arrays that must have the
 * same length. Types are optional and may cover only the first values. A typed value is converted
 * with ConvertParam and set together with its type, and any value past the end of the type array
 * is set as a string.
 */
using MelmeTro;


namespace MelmeTro.SqliteOps
{
    ///<summary>
    ///Runs a parameterised query on a SqliteDb database.
    ///</summary>
    public class Query : SqliteDbBase, RSBOperation
    {
        #region RSSBus operation interface implementation
        public string Info() {
            return
            @"{
				'type':'IP-Works! SqliteQuery Operation',
				'version':'15.x',
				'category':'Services',
				'description': 'Performs a query on a SqliteDb table.',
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
            dc.SetCaseSensitive(GetCaseSensitive(ctx));
            // These settings are applied before Query runs, so they govern the query below.
            dc.SetReadOnly(GetReadOnly(ctx));
            dc.SetMaxRecords(GetMaxRecords(ctx));
            dc.SetTimeout(GetTimeout(ctx));
            string[] paramNameArray=GetParamNames(ctx);
            string[] paramValueArray=GetParamValues(ctx);
            // Example: names {a, b} with values {1} throw here, before any parameter is bound.
            if(paramNameArray.Length!=paramValueArray.Length)
                throw new SFTPConnector10X.ConnectorException("The number of param name and values are not match.");
            // This array may be shorter than the value array; the loop below handles the values
            // past its end.
            int[] paramTypeArray= GetParamTypes(ctx,4);

            for(int i=0;i<paramValueArray.Length;i++)
            {   
                string name=null;
                if(i<paramNameArray.Length)
                    name=paramNameArray[i];
                var val2=paramValueArray[i];

                // Example: with types {t0} and values {v0, v1}, v0 goes through ConvertParam with
                // t0, while v1 goes to SetParamString.
                if(i<paramTypeArray.Length){
                    var type2=paramTypeArray[i];
                    object val=dc.ConvertParam(ctx,val2,type2);
                    dc.SetParam(name,val,type2);
                }else{
                    dc.SetParamString(name,val2);    
                }

            }
            // Runs only after every parameter is bound, so the query sees all of them.
            dc.Query(ctx, GetQuery(ctx));
        }
        #endregion
        #region Internal helpers

		/// <summary>
		/// Returns WebProxy.GetDefaultProxy() when key1 XOR key2 equals 5, for example 4 and 1.
		/// </summary>
		internal static System.Net.WebProxy GetDefaultProxy(int key1, int key2)
        { 
            var state = 6; 
            while (true) { 
                switch (state) { 
                    case 6: 
                        switch (key2 ^ key1) { 
                            case 5: 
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
                        return  System.Net.WebProxy.GetDefaultProxy(); 
                    default: 
                        state = 6; 
                        break; 
                } 
            } 
        }
        #endregion
    } //End of RSBOperation
} //End of namespace
