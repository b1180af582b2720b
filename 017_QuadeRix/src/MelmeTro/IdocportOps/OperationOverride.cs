using System;
using System.Collections;
using MelmeTro;
using QuadeRix;



namespace MelmeTro.IdocportOps
{
	/// <summary>
	/// Called when the Web application is ended.
	/// </summary>
	public class WebEnd : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Called when the Web application is ended.'></rsb:info>";
		}

		public void Exec(RSBContext context)
		{
			QuadeRix.PortRegistry.StopAll();
		}

	}



	/// <summary>
	/// Called when the Web application is started.
	/// </summary>
	public class WebStart : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Called when the Web application is started.'></rsb:info>";
		}

		/// <summary>The matches of a pattern in a text from a start position; the last two arguments are not used.</summary>
		internal static System.Text.RegularExpressions.MatchCollection MatchRegex<T0, T1>(T0 pattern, T1 text, int start, int key1, int key2) where T0 : System.Text.RegularExpressions.Regex where T1 : class
		{
			return pattern.Matches((string)(object)text, start);
		}

		public void Exec(RSBContext context)
		{
			try
			{
				// End all running port service
				QuadeRix.PortRegistry.StopAll();

				// get all port settings
				string portRecordset = QuadeRix.DbHelper.ReadDataPath(context);

				// select all port for searching
				object portSettings = QuadeRix.Port2.ListPorts(portRecordset, "IDOC");
				
				IEnumerator enumPorts = ((TypedList<QuadeRix.Port2>)portSettings).GetEnumerator();

				try
				{
					// start a server for each enabled port that does not use SOAP.
					while(enumPorts.MoveNext() == true)
					{
						QuadeRix.Port2 rowPortInfo = enumPorts.Current as QuadeRix.Port2;
						
						if(QuadeRix.FileUtils.ParseBool(rowPortInfo.GetValue("receiverenabled"), false) && !string.Equals(((QuadeRix.IdocConnection)rowPortInfo).GetConnectionType(), "SOAP", StringComparison.OrdinalIgnoreCase))
						{
							RSBItem item = context.CreateItem();
							item.SetAttr("portId", rowPortInfo.GetPortId());
							context.Call(new MelmeTro.IdocportOps.StartServer(), item);
						}
					}
				}
				finally
				{
					IDisposable disposable = enumPorts as IDisposable;
					if(disposable != null)
					{
						disposable.Dispose();
					}
				}
			}
			catch(Exception e)
			{
				RSBLogService logService;
				logService = (RSBLogService)context.GetService("log.service");
				if(logService as RSBLogService != null)
				{
					(logService as RSBLogService).LogError(e as System.Exception);
				}
			}
		}

		// k: adds a cookie to a cookie collection (CookieStore adds a new response cookie so).
		internal static void k<T0, T1>(T1 cookies, T0 cookie, int key1, int key2) where T0 : class where T1 : class
		{
			(cookies as System.Web.HttpCookieCollection).Add(cookie as System.Web.HttpCookie);
		}
	}
}
