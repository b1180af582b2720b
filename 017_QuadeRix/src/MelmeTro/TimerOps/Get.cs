using System;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.TimerOps
{
	public class Get : RSBOperation
	{
		public string Info()
		{
			string info = "<rsb:info desc='Get a timer task by url.'>" +
						"<ns prefix=timer name=http://www.melmetro.example/ns?TimerOps/v1/>" +
						"<input    name='url'            desc='The url to be requested when the interval elapsed.' required='true' />" +
						"<output   name='url'            desc='The url to be requested when the interval elapsed.' />" +
						"<output   name='interval'       desc='The interval, in minutes, at which to request the url.' />" +
						"<output   name='timeout'        desc='The timeout, in seconds, to request the url.' />" +
						"<output   name='sslacceptcert'  desc='The SSL certificate accept mode. Supported values are * (Accepts all certificates), TRUSTED (Accepts certificates trusted by the server machine), [Certificate Filename] and [Certificate Base64 Encoded String].' />" +
						"<output   name='runcount'       desc='The timer will stop automatically if run count. -1 means unlimited.' />" +
						"<output   name='logfile'        desc='Logging timer running messages to this file.' />" +
						"</rsb:info>";

			return info;
		}

		public void Exec(RSBContext ctx)
		{
			string url = ctx.GetInput("url");

			if ( ! TimerHelper.IsNullOrEmptyText(url) )
			{
				object task = TimerHelper.GetTimer(url);
				if ( task != null )
				{
					ctx.SetOutput("url",  ((UrlPoller)task).GetUrl());
					ctx.SetOutput("interval",  "" + TimerHelper.MillisecondsToMinutes(((UrlPoller)task).GetInterval()));
					ctx.SetOutput("timeout",  "" + ((UrlPoller)task).GetTimeout());
					ctx.SetOutput("sslacceptcert",  ((UrlPoller)task).GetUserAgent());
					ctx.SetOutput("runcount", "" + ((UrlPoller)task).GetRetries());
					ctx.SetOutput("logfile", ((UrlPoller)task).GetLogFile());
					ctx.PushItem("Timer " + ((UrlPoller)task).GetUrl(), "Timer " + ((UrlPoller)task).GetUrl() + " found.");
				}
			}
		}
	}
}
