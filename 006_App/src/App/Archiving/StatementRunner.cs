/*
 * Runs one SQL statement for a request and publishes a single output item. The item carries the
 * affected row count and any values from the connection's first result.
 */
namespace App.Archiving
{
	using System;
	using System.Data.Common;
	using System.Data.OleDb;
	using System.Transactions;
	using System.Windows.Forms;

	using MelmeTro;

	internal class StatementRunner
	{
		public static void ExecuteCommand(ExecutionTarget target, RSBContext context, string connectionName)
		{
			StatementRunner.ExecuteStatement(target, context, connectionName, context.GetInput("query"), ExecutionHelper.j(context));
		}

		public static void ExecuteStatement(ExecutionTarget target, RSBContext context, string connectionName, string query, ParamList<ParamDescriptor> parameters)
		{
			ConnectionHandle connection = null;
			ItemReaderBase reader = null;
			bool opened = false;
			Exception closeError = null;
			int rows;
			ParamList<RSBItem> results;
			RSBItem output;
			try
			{
				// An empty connectionName uses the context's connection, which is left open. A
				// named connection is opened here and marked so that the finally block closes it.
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
				reader = ExecutionHelper.j(connection, query, parameters, 1);
				rows = 0;
				// Only a RowCountResult supplies a count; any other reader reports 0 rows.
				if (reader is RowCountResult)
				{
					rows = ((RowCountResult)reader).GetCount();
				}
				results = connection.mn();
				output = context.GetOutputItem();
				output.SetAttr("rows", string.Concat((object)rows));
				if (results != null && results.jm() > 0)
				{
					ExecutionHelper.A(results.mA(0), output);
				}
				context.PushItem();
			}
			catch (Exception ex)
			{
				// Failures are rethrown as RSBException carrying only the original message.
				throw new RSBException("executestatement", ex.Message);
			}
			finally
			{
				try
				{
					if (reader != null)
					{
						reader.Reset();
					}
				}
				catch (Exception ex)
				{
					// Cleanup errors are held and thrown after both steps run, and a later close
					// error replaces a reset error. If the body already threw, that exception
					// propagates and a cleanup error is not reported.
					closeError = ex;
				}
				try
				{
					if (opened && connection != null)
					{
						connection.mG();
					}
				}
				catch (Exception ex)
				{
					closeError = ex;
				}
			}
			if (closeError != null)
			{
				throw new RSBException("executestatement", closeError.Message);
			}
		}

		public StatementRunner()
		{
		}
	}
}
