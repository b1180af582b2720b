/*
 * Runs a query statement for a context and pushes one output item with the rows-affected count and
 * the attributes of the first cached result row. Execute reads the "query" input and the
 * parameters from the context. ExecuteWithParams uses the context's connection when no url is
 * given, or else creates one for the url, checks it with DoKeyCheck and opens it. It then runs
 * ExecuteQuery with mode 1 and finally closes the result and any connection it opened itself.
 */
using System;
using System.Linq;
using MelmeTro;

namespace FormulaEngine
{
    /// <summary>
    /// Operation specific
    /// </summary>
    internal class StatementExecutor
    {

        /// <summary>
        /// Core method to execute the statement.
        /// </summary>
        public static void Execute(ConnectionKeyChecker impl, MelmeTro.RSBContext context, string url)
        {
            ExecuteWithParams(impl, context, url, context.GetInput("query"), QueryHelpers.GetParameters(context));
        }

        /// <summary>
        /// Overloaded method, used internally to execute the statement.
        /// </summary>
        public static void ExecuteWithParams(ConnectionKeyChecker impl, MelmeTro.RSBContext context, string url, string queryString, ListWrapper<QueryParameter2> parameters)
        {
            CacheConnection metadataTableParams = null;
            RecordSource results = null;
            // Set only after Open returns, so only a connection opened here is closed here. The
            // context's connection is left open.
            bool destroyConn = false;
            System.Exception lastException = null;

            try
            {
                //Without a url, use the connection of the context, else create one for the url.
                if (url == null || url.Length == 0)
                    metadataTableParams = QueryHelpers.GetConnection(context);
                else
                {
                    metadataTableParams = QueryHelpers.CreateConnection(url, context);

                    //Check for required parameters
                    impl.DoKeyCheck(metadataTableParams);
                    metadataTableParams.Open();
                    destroyConn = true;
                }

                results = QueryHelpers.ExecuteQuery(metadataTableParams, queryString, parameters, 1);

                //Populate the output
                int rowsAffected = 0;

                // Only an EmptyRecordSource supplies a count through GetIndex. Any other result
                // reports "rows" as "0".
                if (results is EmptyRecordSource)
                    rowsAffected = ((EmptyRecordSource)results).GetIndex();

                //Fill the output
                ListWrapper<MelmeTro.RSBItem> items = metadataTableParams.GetCachedResults();
                MelmeTro.RSBItem outputItem = context.GetOutputItem();
                outputItem.SetAttr("rows", rowsAffected.ToString());

                if (items != null && items.GetCount() > 0)
                {
                    // Only the first cached item's attributes are copied. Further rows are not
                    // written.
                    QueryHelpers.CopyAttributes(items.ElementAt(0), outputItem);
                }

                context.PushItem();
            }
            catch (System.Exception ex)
            {
                // Only the message of the failure is carried into the RSBException.
                throw new RSBException("executestatement", ex.Message);
            }
            finally
            {
                // Close errors are recorded, with the later one replacing the earlier. They are
                // thrown after the finally only when the main work succeeded; otherwise the
                // exception from the catch propagates and they are dropped.
                try
                {
                    if (results != null) results.Close();
                }
                catch (System.Exception e) { lastException = e; }

                try
                {
                    if (destroyConn && metadataTableParams != null)
                        metadataTableParams.Close();
                }
                catch (System.Exception e)
                {
                    lastException = e;
                }
            }

            //If an exception happened while closing the connection, throw
            if (lastException != null)
                throw new RSBException("executestatement", lastException.Message);

        } //End of ExecuteWithParams()

    }
}
