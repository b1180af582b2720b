/*
 * Runs a stored procedure through the DbOps executor. Exec opens a SqlDbCrud on the resolved
 * connection, adds each inparam:* input as a typed, sized parameter, registers each listed output
 * parameter, applies the return-value and paging settings, then runs the procedure as either a
 * dynamic or a plain call. Types and sizes come from the optional paramtype:* and paramsize:*
 * inputs and otherwise fall back to the executor's defaults.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using MelmeTro;
using DbOperations;

namespace MelmeTro.DbOps
{
	public class Call : SqlDbBase, RSBOperation
	{
		public string Info()
		{
			string info = "<rsb:info desc='Executes a stored procedure in the database.'>" +
						 BuildAllConnectionInputs("db", "", true, true, true) + 
						 SqlDbBase.INPUT_API + 
						 "<input name=sp desc='The name of the stored procedure.' required=true/>" +
						 "<input name=dynamic desc='The type of stored procedure. True if this is a dynamic stored procedure.' default='false'/>" +
						 "<input name=inparam:* desc='Stored procedure input parameters with a value other than null.' />" +
						 "<input name=outparams desc='Enter stored procedure output parameters, separated by commas.' />" +
						 "<input name='paramtype:*' desc='The data type of a specified data column.' required='false' />" +
						 "<input name='paramsize:*' desc='The data type of a specified data column.' required='false' />" +
						 "<input name=nullparams desc='Enter stored procedure parameters with a null value, separated by commas.' />" +
						 "<input name=pushreturn desc='Stored procedures can have output parameters and return values which are pushed at the end. You can choose not to see this output.' values='TRUE,FALSE' default='TRUE'/>" +
						 "<input name='fromrow' desc='Number of rows to skip from start.' required='false' default='0' />" +
						 "<input name='maxrows' desc='Maximum number of rows to return from the database. Set to -1 to get all results.' required='false' default='-1' />" +
						 BuildNsPrefixTag("db", "DbOps", "") + 
						 BuildNsPrefixTag("sp", "SP", "") + 
						 BuildWildcardOutputTag("db", "Output varies based upon the stored procedure.") + 
						 BuildOutputTag("sp", "isresultitem", "Output was the result of a return value from the procedure or function.") +  
						 "</rsb:info>";

			return info;
		}

		// Execute stored procedure.
		public void Exec(RSBContext ctx)
		{
			if(ctx == null)
				throw new DateFormatException("The RSBContext can't be null.");

			CrudExecutor dbOps = new SqlDbCrud(8);
			dbOps.SetConnection(GetProviderOrDriver(ctx), GetConnection(ctx), GetUser(ctx), GetPassword(ctx));
			
			// Despite its name this holds the input parameter values keyed by name; when it is
			// null no input parameters are added.
			Hashtable paramTypes = GetInParams(ctx);
			Hashtable types = GetParamTypes(8, ctx);
			Hashtable paramSizes = GetParamSizes(-1, ctx);
			if(paramTypes != null)
			{
				IEnumerator it = paramTypes.Keys.GetEnumerator();
				while(it.MoveNext())
				{
					string name = (string) it.Current;
					string param = (string) paramTypes[name];
					// The sentinel __rssbusnull__ is how an explicit null value arrives, and it is
					// passed on as a real null.
					if(string.Equals("__rssbusnull__", param))
						param = null;
				
					// Type and size start from the executor defaults and are replaced only when a
					// paramtype:* or paramsize:* entry exists under exactly the same key.
					int type = dbOps.GetParamType();
					if(types != null && types.ContainsKey(name))
						type = (int) types[name];

					int size = dbOps.GetParamSize();
					if(paramSizes != null && paramSizes.ContainsKey(name))
						size = InputHelper.ToInt32(paramSizes[name] as string);

					dbOps.AddParameter(name, 
						dbOps.GetParamValue(ctx, param, type),
						type,
						size);
				}
			}

			string[] outputParams = GetOutParams(ctx);
			for(int i = 0; i < outputParams.Length; i++)
			{
				string name = outputParams[i];
				int type = dbOps.GetOutputParamType();
				// Output names are lowercased before lookup, unlike input names, so an output
				// listed as OutVal matches a type or size entry keyed outval.
				string key = name.ToLower();
				if(types != null && types.ContainsKey(key))
					type = (int) types[key];

				int size = dbOps.GetParamSize();
				if(paramSizes != null && paramSizes.ContainsKey(key))
					size = InputHelper.ToInt32(paramSizes[key] as string);

				dbOps.AppendOutput(name,
					type,
					size);
			}

			// Per Info, fromrow defaults to 0 and maxrows to -1, which returns all rows.
			dbOps.SetReturnParam(GetPushReturn(ctx));
			dbOps.SetFromRow(GetFromRow(ctx));
			dbOps.SetMaxRows(GetMaxRows(ctx));
			dbOps.SetReturnRows(false);
			if(GetDynamic(ctx))
				dbOps.ExecDynamic(ctx, GetStoredProc(ctx), 5);
			else
				dbOps.ExecStoredProc(ctx, GetStoredProc(ctx));
 		}

		/// <summary>
		/// Assigns text to the command's CommandText by casting it through object to string; the
		/// two int arguments are not read.
		/// </summary>
		internal static void SetCommandText<T0, T1>(T1 command, T0 text, int reserved1, int reserved2) where T0 : class where T1 : System.Data.Common.DbCommand
		{
			command.CommandText = (string)(object)text;
		}
	}
}
