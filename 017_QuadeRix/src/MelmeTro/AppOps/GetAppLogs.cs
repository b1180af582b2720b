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
    /// Pages through app_logs using the same OData flow as the request logs, with only timestamp
    /// and id typed.
    /// </summary>
    public class GetAppLogs : DatabaseSchemaBuilder, RSBOperation
    {
        public void Exec(RSBContext cx)
        {

            try
            {
                //Before Exec
                this.Initialize(cx);

                object odataSchema = new TypedTable<string, string>();
                (odataSchema as TypedTable<string, string>).Put("timestamp", "datetime");
                (odataSchema as TypedTable<string, string>).Put("id", "int");

                //Start Processing the query
                RSBItem ri = cx.GetMetaItem();

                // Defaults to newest first when the client gave no order.
                if (string.IsNullOrEmpty(ri.GetAttr("odata:orderby")))
                {
                    (ri as RSBItem).SetAttr("odata:orderby", "timestamp desc");
                }

                // Only build data found in metadata - $select, $filter only needed for this scenario
                object odataSelect = (ri as RSBItem).GetAttr("odata:select");
                if (odataSelect is string == false)
                    odataSelect = "*";

                object odataFilter = (ri as RSBItem).GetAttr("odata:filter");

                object odataTop = (ri as RSBItem).GetAttr("odata:top");
                object odataSkip = (ri as RSBItem).GetAttr("odata:skip");
                object odataOrderBy = (ri as RSBItem).GetAttr("odata:orderby");

                // The default navigation here is "logs", not the table name; the builder below
                // receives app_logs as its table argument.
                object odataTable = FileUtils.DefaultIfEmpty(ri.GetAttr("odata:navigation"), "logs");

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
                        // build the "LOGS/$count" query statement (no need for select)
                        object sql = ODataQueryBuilder.Parse(
                            "app_logs/$count", "app_logs",
                            null, odataFilter as string, null, null, null, null //suppress "select" from the SQL statement
                            );


                        // get the SQL statement in a string form and pass it to dbh for execution
                        object cmdtxt = (sql as ODataQueryBuilder).Query.GetSql();

                        getCount =
                             DbHelper.CountRows(Database, cmdtxt as string,
                               (sql as ODataQueryBuilder).Columns, (sql as ODataQueryBuilder).FilterValues, (odataSchema as TypedTable<string, string>)		  
							   );
                    }
                    catch (System.Exception ex)
                    {
                        throw new RSBException("GetAppLogs", ProtocolException.GetMessage(ex));
                    }
                }

                try
                {
                    // build the FINAL app_logs query and execute
                    object sql = ODataQueryBuilder.Parse(
                        FileUtils.FirstNonEmpty(odataTable as string, "logs", "app_logs"), 
                        "app_logs",
                        odataSelect as string, odataFilter as string, odataTop as string, odataSkip as string, odataOrderBy as string, 
						meta_info as TypedList<string>
						);

                     object cmdtxt = (sql as ODataQueryBuilder).Query.GetSql();        

                    // initialize metadata column datatype dictionary for fetchdata
                    DbHelper.WriteRows(
                        Database, (sql as ODataQueryBuilder).Columns, (sql as ODataQueryBuilder).FilterValues, (odataSchema as TypedTable<string, string>)
                        );

                    object reader = Database.Query(cmdtxt as string);
                    DbHelper.OutputRowsWithCount(cx, reader as DataResult, getCount );
                }
                catch (System.Exception ex)
                {
                    throw new RSBException("GetAppLogs", ProtocolException.GetMessage(ex));
                }



            }//End Try
            finally
            {
                // Runs regardless of success or failure.
                Database.GetAutoCommit();
            }

        }//Exe()

        public string Info()
        {
            string info = "<rsb:info desc='Gets the app log.'>" +
                                    "<output name='id' description='The Id of the log.'/>" +
                                    "<output name='type' description='The type of log message.'/>" +
                                    "<output name='script' description='The app causing the error.'/>" +
                                    "<output name='message' description='The message.'/>" +
                                    "<output name='timestamp' description='The time when the event occurred.'/>" +
                                    "</rsb:info>";

            return info;
        }

    }// Class

}
