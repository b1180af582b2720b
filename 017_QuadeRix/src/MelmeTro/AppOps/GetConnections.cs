/*
 * Lists data connections stored in the 'Connections' section of app_settings, either all of them
 * or only the one named by the input. Exec opens a store from the context and runs the query
 * through it. It pushes one output item per matching row. Resume in the outer finally runs whether
 * the query succeeds or throws, and any failure is rethrown as an RSBException.
 */
using QuadeRix;
using System;
using MelmeTro;

namespace MelmeTro.AppOps
{
	public class GetConnections : RSBOperation
	{
		
		public void Exec(RSBContext a)
		{
			object a2 = DbHelper.CreateStore(a);
			try
			{
				((IJobScheduler)a2).Pause();
				// An empty or missing name input means no filter, so every connection row is
				// pushed.
				object a3 = FileUtils.DefaultIfEmpty(a.GetInput("name"), "");
				object a4 = "SELECT name, value FROM app_settings where section = 'Connections'";
				object obj = ((IJobScheduler)a2).ScheduleJob(a4 as string, null);
				try
				{
					while (((DataResult)obj) != null && ((DataResult)obj).Read())
					{
						object obj2 = EdiHelpers.FormatAsString<object>(((DataResult)obj).GetValue(0), 'Î', 136);
						// The stored value is split on '+': element 0 becomes providername and
						// element 1 becomes connectionstring.
						object option = FileUtils.SplitByChar(EdiHelpers.FormatAsString<object>(((DataResult)obj).GetValue(1), 'ʞ', 728), false, '+', false);
						// The match ignores case, so an input of "Main" selects a stored "main".
						if (!FileUtils.IsNullOrEmpty(a3 as string) && !FileUtils.EqualsIgnoreCase(a3 as string, (string)obj2))
						{
							continue;
						}
						a.SetOutput("name", (string)obj2);
						a.SetOutput("providername", (option as string[])[0]);
						a.SetOutput("connectionstring", (option as string[])[1]);
						a.PushItem();
					}
				}
				finally
				{
					if ((DataResult)obj != null)
					{
						((DataResult)obj).Close();
					}
				}
			}
			catch (Exception val)
			{
				throw new RSBException("GetConnections", ProtocolException.GetMessage((Exception)val));
			}
			finally
			{
				(a2 as IJobScheduler)?.Resume();
			}
		}
		
		public string Info()
		{
			return "<rsb:info desc='Gets the data connections.'><input name='name' description='Name of the data connection.'/><output name='name' description='Name of the data connection.'/><output name='providername' description='The name of ADO.NET provider for the data connection.'/><output name='connectionstring' description='The connection string for the data connection.'/></rsb:info>";
		}
	}
}
