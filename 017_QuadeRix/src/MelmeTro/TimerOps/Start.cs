using System;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.TimerOps
{
	public class Start : RSBOperation
	{
		public string Info()
		{
			string info = "<rsb:info desc='Start or update a timer task.'>" +
						"<ns prefix=timer name=http://www.melmetro.example/ns?TimerOps/v1/>" +
						"<input   name='url'            required='true' desc='The url to be requested when the interval elapsed.' />" +
						"<input   name='interval'       default='1'    desc='The interval, in minutes, at which to request the url. Default 1 minute.' />" +
						"<input   name='timeout'        default='60'    desc='The timeout, in seconds, to request the url.' />" +
						"<input   name='sslacceptcert'  default='*'     desc='The SSL certificate accept mode. Supported values are * (Accepts all certificates), TRUSTED (Accepts certificates trusted by the server machine), [Certificate Filename] and [Certificate Base64 Encoded String].' style='multiline' />" +
						"<input   name='runcount'       default='-1'    desc='The timer will stop automatically if run count. -1 means unlimited.' />" +
						"<input   name='logfile'                        desc='Logging timer running messages to this file.' />" +
						"<output  name='result'         desc='True if start timer successfully. Otherwise, false.' />" +
						"</rsb:info>";

			return info;
		}

		public void Exec(RSBContext ctx)
		{
			object url = ctx.GetInput("url");
			bool result = false;
			object logfile = ctx.GetInput("logfile");
			try
			{
				int interval = TimerHelper.MinutesToMilliseconds(TimerHelper.ParseDoubleOrDefault(ctx.GetInput("interval"), 1.0));
				int timeout = TimerHelper.ParseIntOrDefault(ctx.GetInput("timeout"), 60);
				string sslacceptcert = TimerHelper.TextOrDefault(ctx.GetInput("sslacceptcert"), "*");
				int runcount = TimerHelper.ParseIntOrDefault(ctx.GetInput("runcount"), -1);
				TimerHelper.SetTimer((string)url, interval, timeout, sslacceptcert, runcount, (string)logfile, ((OperationContext)ctx).GetServerContext().Runtime.AppRootDir, ((OperationContext)ctx).GetServerContext().Runtime.AppBinPath);
				result = true;
			}
			finally
			{
				ctx.SetOutput("result", TimerHelper.BoolToText(result));
				ctx.PushItem("Start Timer", "Gets " + ((string)url) + " each " + TimerHelper.ParseDoubleOrDefault(ctx.GetInput("interval"), 1.0) + " minutes.");
			}
		}

		internal static void G<T0, T1>(T0 response, T1 url, int key1, int key2) where T0 : class where T1 : class
		{
			(response as System.Web.HttpResponse).Redirect(url as string);
		}
	}
}
