/*
 * Runs a connection check and writes "true" or "false" to the context output "result" whatever
 * happens. Failures are swallowed unless the "failwitherror" input is true, in which case they
 * surface as RSBException.
 */
using System;

using MelmeTro;


namespace App.Metadata {
	#region Statement
	
	internal class ConnectionTester {
		
		#region [Functions]

		public static void TestConnection(AdoOperationBase operation, MelmeTro.RSBContext context, string connectionString) {
			bool failWithError = false;
			string result = "false";
			
			CacheConnection connection = null;
			// Set only when this method opened the connection itself, so a connection obtained
			// through QueryHelper.OpenConnection is not closed here.
			bool opened = false;
			System.Exception closeError = null;
			
			try {
				failWithError = MelmeTro.DortaRo.GetAsBool(context.GetInput("failwitherror"));
				
				if (connectionString == null || connectionString.Length <= 0) {
					connection = QueryHelper.OpenConnection(context);
				} else {
					connection = QueryHelper.CreateConnection(connectionString, context);
					operation.SetConnection(connection);
					
					connection.Open();
					opened = true;
				}
				
				connection.TestConnection();
				result = "true";
			} catch (System.Exception ex) {
				if (failWithError) {
					throw new MelmeTro.RSBException("testconnection", ex.Message);
				}
			} finally {
				context.SetOutput("result", result);
				
				try {
					if (opened && connection != null) {
						connection.CloseConnection();
					}
				} catch (System.Exception ex) {
					closeError = ex;
				}
			}
			
			// A close failure is reported only when the try block did not already throw, because a
			// thrown RSBException skips this check.
			if (closeError != null) {
				throw new MelmeTro.RSBException("testconnection", closeError.Message);
			}
		}
		#endregion
	}
	#endregion
}
