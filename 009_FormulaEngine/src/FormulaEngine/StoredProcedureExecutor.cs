using System;
using MelmeTro;


namespace FormulaEngine
{
    /// <summary>
    /// Operation specific
    /// </summary>
    internal class StoredProcedureExecutor
    {
        /// <summary>
        /// Method to execute the stored procedure.
        /// </summary>
        public static void Execute(ConnectionKeyChecker impl, MelmeTro.RSBContext context, string url)
        {
            CacheConnection metadataTableParams = null;
            bool destroyConn = false;
            System.Exception lastException = null;

            // A connection is closed here only if it was opened here; the context's connection is
            // left open.
            try
            {
                //Without a url, use the connection of the context, else create one for the url.
                if (url == null || url.Length == 0)
                    metadataTableParams = QueryHelpers.GetConnection(context);
                else
                {
                    metadataTableParams = QueryHelpers.CreateConnection(url, context);

                    // The key check runs before the connection is opened.
                    impl.DoKeyCheck(metadataTableParams);
                    metadataTableParams.Open();
                    destroyConn = true;
                }

                string queryString = context.GetInput("procedure");
                ListWrapper<QueryParameter2> parameters = QueryHelpers.GetParameters(context);

                // The query runs in mode 4, where statements use 1.
                RecordSource results = QueryHelpers.ExecuteQuery(metadataTableParams, queryString, parameters, 4);

                //Populate the output
                QueryHelpers.WriteItemList(results, context);
            }
            catch (System.Exception ee)
            {
                // Any failure is rethrown with only its message, losing the original type and
                // stack.
                throw new RSBException("executesp", ee.Message);
            }
            finally
            {
                try
                {
                    if (destroyConn && metadataTableParams != null)
                        metadataTableParams.Close();
                }
                catch (System.Exception e)
                {
                    // A close failure is held and thrown after the finally, so it does not mask an
                    // exception already in flight.
                    lastException = e;
                }
            }

            //If an exception happened while closing the connection, throw
            if (lastException != null)
                throw new RSBException("executesp", lastException.Message);
        }

    }
}
