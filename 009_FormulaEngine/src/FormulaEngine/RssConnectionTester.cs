/*
 * Tests a connection and reports the outcome through the context output "result", which is "true"
 * only when TestConnection returns without throwing and "false" otherwise. With a null or empty
 * connection string the context's existing connection is reused; otherwise a new one is created,
 * passed to checker.DoKeyCheck and opened. Failures are swallowed unless the "failwitherror" input
 * reads true, in which case they are raised as RSBException.
 */
using System;
using MelmeTro;

namespace FormulaEngine
{
    class RssConnectionTester
    {

        public static void TestConnection(FormulaEngine.ConnectionKeyChecker checker, MelmeTro.RSBContext context, string connectionString)
        {
            bool failWithError = false;

            string result = "false";

            CacheConnection connection = null;

            bool opened = false;

            Exception closeError = null;

            try
            {
                // If reading this input throws, failWithError is still false, so that error is
                // swallowed too.
                failWithError = DortaRo.GetAsBool(context.GetInput("failwitherror"));
                if (connectionString == null || connectionString.Length <= 0)
                {
                    connection = QueryHelpers.GetConnection(context);
                }
                else
                {
                    connection = QueryHelpers.CreateConnection(connectionString, context);

                    checker.DoKeyCheck(connection);

                    connection.Open();

                    opened = true;
                }

                connection.TestConnection();

                result = "true";
            }
            catch (Exception ex)
            {
                if (failWithError)
                {
                    throw new RSBException("testconnection", ex.Message);
                }
            }
            finally
            {
                context.SetOutput("result", result);

                try
                {
                    // Only a connection opened here is closed; one taken from the context is left
                    // open.
                    if (opened && connection != null)
                    {
                        connection.Close();
                    }
                }
                catch (Exception closeEx)
                {
                    closeError = closeEx;
                }
            }

            // A close failure is raised after the finally block, so the output has already been
            // written by then.
            if (closeError != null)
            {
                throw new RSBException("testconnection", closeError.Message);
            }
        }
    }
}
