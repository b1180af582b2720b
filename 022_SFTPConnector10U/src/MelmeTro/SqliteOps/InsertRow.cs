/*
 * Inserts a single row in one Exec call. Exec opens a new SqlDBContainer from the provider, URL,
 * user and password inputs, applies the dialect and the profile, sets the field values together
 * with their types, and inserts into the named table. Unlike InsertFeed, it keeps no state in
 * fields between calls. The file also holds helpers that forward to HttpRequest.BinaryRead and
 * Double.IsPositiveInfinity when their two keys match.
 */
using System;
using MelmeTro;


namespace MelmeTro.SqliteOps
{
    ///<summary>
    ///Inserts a new row in a SqliteDb table.
    ///</summary>
    public class InsertRow : SqliteDbBase, RSBOperation
    {
        #region RSSBus operation interface implementation
        public string Info() {
            return
            @"{
				'type':'IP-Works! InsertRow Operation',
				'version':'15.x',
				'category':'Services',
				'description': 'Inserts a new row in a SqliteDb table.',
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

            // A local container is created on every call, so separate calls share no connection or
            // field values.
            SFTPConnector10X.DBContainer dc = new SFTPConnector10X.SqlDBContainer(4);
            dc.Open(GetProvider(ctx), SqliteDbUrl, GetUser(ctx), GetPassword(ctx));

            //set dialect from Input
            dc.SetDialect(GetDialect(ctx));

            //Setup properties using the inputs provided to this operation
            dc.SetProfile(GetProfile(ctx));
            // Field values and their types must be in place before Insert runs.
            dc.SetFieldValues(GetFieldValues(ctx), GetFieldTypes(4, ctx));
            // The count that Insert returns is dropped here, whereas InsertFeed adds it up.
            dc.Insert(ctx, GetTableName(ctx));
        }      
        #endregion
        #region Internal helpers

        /// <summary>
        /// Returns request.BinaryRead(count) when key1 XOR key2 equals 121, for example key1 = 120
        /// and key2 = 1.
        /// </summary>
        internal static byte[] BinaryRead(System.Web.HttpRequest request, int count, int key1, int key2)
        { 
            var state = 6; 
            while (true) { 
                switch (state) { 
                    case 6: 
                        switch (key2 ^ key1) { 
                            case 121: 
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
                        return  request.BinaryRead(
                            count
                        ); 
                    default:
                        state = 6; 
                        break; 
                } 
            } 
        }
        /// <summary>
        /// Starts in state 2; when key1 XOR key2 equals 9 (for example 8 and 1), it moves to state
        /// 7 and returns Double.IsPositiveInfinity for the argument.
        /// </summary>
        internal static bool IsPositiveInfinity(double d, int key1, int key2)
        { 
            var state = 2; 
            while (true) { 
                switch (state) { 
                    case 2: 
                        switch (key2 ^ key1) { 
                            case 9: 
                                state = 7; 
                                break; 
                            default: 
                                state = 5; 
                                break;
                        } 
                        break;
                    case 4:
                    case 7:
                        return  Double.IsPositiveInfinity(
                            d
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
