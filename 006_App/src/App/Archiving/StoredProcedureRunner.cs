/*
 * Runs the stored procedure named by the "procedure" input with the context's parameters, and
 * hands the reader to ExecutionHelper.I to publish the results.
 */
namespace App.Archiving
{
	using System;
	using System.Data.Common;
	using System.Data.OleDb;
	using System.Transactions;
	using System.Windows.Forms;

	using MelmeTro;

	internal class StoredProcedureRunner
	{
		public static void Execute(ExecutionTarget target, RSBContext context, string connectionName)
		{
			ConnectionHandle connection = null;
			bool opened = false;
			Exception closeError = null;
			string procedure;
			ParamList<ParamDescriptor> parameters;
			ItemReaderBase reader;
			try
			{
				// Only a named connection is opened here and closed in the finally block; the
				// context's own connection stays open.
				if (connectionName == null || connectionName.Length <= 0)
				{
					connection = ExecutionHelper.m(context);
				}
				else
				{
					connection = ExecutionHelper.w(connectionName, context);
					target.m(connection);
					connection.mO();
					opened = true;
				}
				procedure = context.GetInput("procedure");
				parameters = ExecutionHelper.j(context);
				reader = ExecutionHelper.j(connection, procedure, parameters, 4);
				ExecutionHelper.I(reader, context);
			}
			catch (Exception ex)
			{
				throw new RSBException("executesp", ex.Message);
			}
			finally
			{
				try
				{
					if (opened && connection != null)
					{
						connection.mG();
					}
				}
				catch (Exception ex)
				{
					// A close failure is reported after the finally block only when execution
					// succeeded; otherwise the wrapped execution error propagates instead.
					closeError = ex;
				}
			}
			if (closeError != null)
			{
				throw new RSBException("executesp", closeError.Message);
			}
		}

		public StoredProcedureRunner()
		{
		}
	}
}
