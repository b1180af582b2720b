/*
 * Runs at web application shutdown: it creates an empty item and requests the feed at a path
 * joined from an encoded "Port" segment and "WebEnd". Any failure is logged through log.service
 * when one is registered and is never rethrown, so shutdown continues.
 */
using System;

using MelmeTro;
using QuadeRix;

namespace MelmeTro.AppOps
{
	/// <summary>
	/// Summary description for web stop
	/// </summary>
	public class WebEnd : TransactionHelper, RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Called when the Web application is shut down.'><ns prefix='app' name='http://www.vendor.example/ns?AppOps/v1/'/></rsb:info>";
		}

		public void Exec(RSBContext a)
		{
			try
			{
				object item = a.CreateItem();
				a.GetFeed(PathAndCryptoSupport.JoinPaths<string, string>(TransferEventsBase.EncodeValue<string>("Port", 'ʙ', 642), "WebEnd", 490, 461), (RSBItem)item);
			}
			catch (Exception ex)
			{
				var exception = ex;
				object obj3 = (RSBLogService)a.GetService("log.service");
				if ((RSBLogService)obj3 != null)
				{
					((RSBLogService)obj3).LogError((Exception)exception);
				}
			}
		}
	}
}
