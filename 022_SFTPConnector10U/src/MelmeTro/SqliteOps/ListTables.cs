/*
 * Lists the database's tables. Exec opens a SqlDBContainer from the provider, URL, user and
 * password inputs and has it invoke QueryTables. The only filter it passes is a type array holding
 * "TABLE", and "Table" is the last argument. Unlike InsertRow, it sets no dialect or profile
 * before the call. The file also holds helpers that concatenate strings and call LastIndexOf once
 * their two keys match.
 */
using System;
using MelmeTro;


namespace MelmeTro.SqliteOps
{
    ///<summary>
    ///Lists the tables of a SqliteDb database.
    ///</summary>
    public class ListTables : SqliteDbBase, RSBOperation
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

            // A new container is opened for each call, using the same connection inputs as the
            // other operations.
            SFTPConnector10X.DBContainer dc = new SFTPConnector10X.SqlDBContainer(4);
            dc.Open(GetProvider(ctx), SqliteDbUrl, GetUser(ctx), GetPassword(ctx));

            // Unlike ListColumns, no table name is passed; the three leading nulls leave those
            // arguments unset.
            dc.Invoke(ctx, "QueryTables", new object[] { null, null, null, new string[]{"TABLE"}, "Table" });
        }

        #endregion
        #region Internal helpers

		/// <summary>
		/// Returns str0 + str1 + str2 when key1 XOR key2 equals 3, for example 1 and 2; C#
		/// concatenation treats a null string as empty.
		/// </summary>
		internal static string Concat(string str0, string str1, string str2, int key1, int key2)
        { 
            var state = 6; 
            while (true) { 
                switch (state) { 
                    case 6: 
                        switch (key2 ^ key1) { 
                            case 3: 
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
                        return  str0 + str1 + str2; 
                    default: 
                        state = 6; 
                        break; 
                } 
            } 
        }
		
        /// <summary>
        /// When key1 XOR key2 equals 121, it returns text.LastIndexOf(value, startIndex), which
        /// searches backward from startIndex; for example, "a.b.c" with "." and 4 gives 3.
        /// </summary>
        internal static int LastIndexOf(string text, string value, int startIndex, int key1, int key2)
        { 
            var state = 2; 
            while (true) { 
                switch (state) { 
                    case 2: 
                        switch (key2 ^ key1) { 
                            case 121: 
                                state = 7; 
                                break; 
                            default: 
                                state = 5; 
                                break; 
                        } 
                        break; 
                    case 4: 
                    case 7: 
                        return  text.LastIndexOf(
                            value,
                            startIndex
                        ); 
                    default: 
                        state = 2; 
                        break; 
                } 
            } 
        }
        #endregion
    } //End of RSBOperation
} //End of namespace
