/*
 * Overwrites one named row in the Connections section of app_settings with the provider name and
 * connection string joined by "+", then echoes the three inputs as one output item. The store is
 * paused before the UPDATE and, when it exists, resumed in the finally block. Any failure is
 * rethrown as an RSBException tagged UpdateConnection.
 */
using System;

using MelmeTro;
using QuadeRix;

namespace MelmeTro.AppOps
{
	public class UpdateConnection : RSBOperation
	{

		public void Exec(RSBContext ctx)
		{
			object obj1 = DbHelper.CreateStore(ctx);
			object obj2 = new ListWrapper<ScriptParameter>();
			try
			{
				((IJobScheduler)obj1).Pause();

				string sql = "UPDATE app_settings SET section='Connections', value=@value WHERE name=@name";

				// The provider name comes first, so the stored value reads as provider, "+",
				// connection string.
				Array values = new string[] {
					ctx.GetInput("providerName"),
					ctx.GetInput("ConnectionString")
				};
				((ListWrapper<ScriptParameter>)obj2).Add(new ScriptParameter("value", FileUtils.JoinWithSeparator("+", (string[])values, false)));
				((ListWrapper<ScriptParameter>)obj2).Add(new ScriptParameter("name", ctx.GetInput("name")));

				((IJobScheduler)obj1).ScheduleTask( sql, ((ListWrapper<ScriptParameter>)obj2));

				ctx.SetOutput("name", ctx.GetInput("name"));
				ctx.SetOutput("providername", ctx.GetInput("providerName"));
				ctx.SetOutput("connectionstring", ctx.GetInput("connectionString"));

				ctx.PushItem();
			}
			catch (Exception e)
			{
				object ex = e;
				throw new RSBException("UpdateConnection", ProtocolException.GetMessage((Exception)ex));
			}
			finally
			{
				if ((IJobScheduler)obj1 != null)
				{
					((IJobScheduler)obj1).Resume();
				}
			}
		}

		public string Info()
		{
			return "<rsb:info desc='Updates the data connections.'><input name='name' description='Name of the data connection' required='true'/><input name='providerName' description='The name of ADO.NET provider for the data connection.' required='true'/><input name='connectionString' description='The connection string for the data connection' required='true'/></rsb:info>";
		}
	}
}
