using System;

namespace MelmeTro.AppOps
{
    using global::MelmeTro;
    using global::QuadeRix;

    using global::System.Collections;


    using global::System.Data;
    using global::System.Text;

    using global::System.Runtime.Serialization;

    /// <summary>
    /// Pages through app_api_requests with OData select, filter, top, skip and orderby, plus an
    /// optional total count.
    /// </summary>
    public class GetAPIRequestLogs : DatabaseSchemaBuilder, RSBOperation
    {
        public void Exec(RSBContext cx)
        {

            try
            {
                //Before Exec
                this.Initialize(cx);

                // This is the type map used to bind filter values for these columns; all other
                // columns are treated with default typing.
                object odataSchema = new TypedTable<string, string>();
                (odataSchema as TypedTable<string, string>).Put("timestamp", "datetime");
                (odataSchema as TypedTable<string, string>).Put("id", "int");
                (odataSchema as TypedTable<string, string>).Put("bytes", "long");

                //Start Processing the query
                RSBItem ri = cx.GetMetaItem();

                // Ordering defaults to newest first. It is written back into the meta item so the
                // later read picks it up.
                if (string.IsNullOrEmpty((ri as RSBItem).GetAttr("odata:orderby")))
                {
                    (ri as RSBItem).SetAttr("odata:orderby", "timestamp desc");
                }


                // Only build data found in metadata - $select, $filter only needed for this scenario
                Object odataSelect = (ri as RSBItem).GetAttr("odata:select");
                // A missing select means all columns.
                if (odataSelect is string == false)
                    odataSelect = "*";

                object odataFilter = (ri as RSBItem).GetAttr("odata:filter");

                // Get paging attributes from metadata object
                Object odataTop = (ri as RSBItem).GetAttr("odata:top");
                Object odataSkip = (ri as RSBItem).GetAttr("odata:skip");
                Object odataOrderBy = (ri as RSBItem).GetAttr("odata:orderby");

                Object odataTable = FileUtils.DefaultIfEmpty((ri as RSBItem).GetAttr("odata:navigation"), "app_api_requests");

                // build column datatype dictionary for meta-data only
                // this will be used when performing the query
                object meta_info = DbHelper.ReadKeyList(ri);

                // Indicate if there was no results for the count with a -1
                // Executing the query to get count and get the real data
                int getCount = -1;

                if (DbHelper.HasCountMeta(cx))
                {
                    try
                    {

                        // build the APP_API_REQUEST/$count query statement (no need for select)
                        object sql = ODataQueryBuilder.Parse(
                            "app_api_requests/$count", "app_api_requests",
                            null, odataFilter as string, null, null, null, null
                            ); // Need to suppress the "select" and "table" parameters otherwise it will mess up the SQL statement

                        // get the SQL statement in a string form and pass it to dbh for execution
                        object cmdtxt = (sql as ODataQueryBuilder).Query.GetSql();

                        getCount = 
                            DbHelper.CountRows(Database, cmdtxt as string, 
                                (sql as ODataQueryBuilder).Columns, (sql as ODataQueryBuilder).FilterValues, (odataSchema as TypedTable<string, string>));
                    }
                    catch (System.Exception ex)
                    {
                        throw new RSBException("GetAPIRequestLogs", ProtocolException.GetMessage(ex));
                    }
                }

                try
                {
                    // build the FINAL app_api_request query and execute query
                    object sql = ODataQueryBuilder.Parse(
                        odataTable as string, "app_api_requests",
                        odataSelect as string, odataFilter as string,
                        odataTop as string, odataSkip as string, odataOrderBy as string, meta_info as TypedList<string>
                        );


                    object cmdtxt = (sql as ODataQueryBuilder).Query.GetSql();

                    // initialize metadata column datatype dictionary for fetchdata
                    DbHelper.WriteRows(
                        Database, (sql as ODataQueryBuilder).Columns, (sql as ODataQueryBuilder).FilterValues, (odataSchema as TypedTable<string, string>)
                        );

                    DbHelper.OutputRowsWithCount(cx,
                        Database.Query(cmdtxt as string),
                        getCount );


                }
                catch (System.Exception ex)
                {
                    throw new RSBException("GetAPIRequestLogs", ProtocolException.GetMessage(ex));
                }
            }//End Try
            finally
            {
                // Runs on every path through Exec, including failures.
                Database.GetAutoCommit();
            }
        }

        public string Info()
        {
            string info = "<rsb:info desc='Gets the API request log.'>" +
                                                "<output name='id' description='The Id of the request.'/>" +
                                                "<output name='url' description='The URL of the request.'/>" +
                                                "<output name='timestamp' description='The time when the request was handled.'/>" +
                                                "<output name='method' description='The HTTP method.'/>" +
                                                "<output name='user' description='The user.'/>" +
                                                "<output name='remoteip' description='The remote IP address from the request.'/>" +
                                                "<output name='table' description='The table of the request.'/>" +
                                                "<output name='status' description='The status of the request result.'/>" +
                                                "<output name='bytes' description='The size of the request.'/>" +
                                                "</rsb:info>";

            return info;
        }
    }

}
