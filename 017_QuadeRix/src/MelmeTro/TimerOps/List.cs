using System;
using System.Collections;
using System.Collections.Generic;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.TimerOps
{
	public class List : RSBOperation
	{
		public string Info()
		{
			string info = "<rsb:info desc='List all timer task.'>" +
						"<ns prefix=timer name=http://www.melmetro.example/ns?TimerOps/v1/>" +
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
			ArrayList items = TimerHelper.GetAllTimers();

			for ( int i = 0; i < items.Count; i ++ )
			{
				object task = (UrlPoller)(items)[i];
				ctx.SetOutput("url",  ((UrlPoller)task).GetUrl());
				ctx.SetOutput("interval",  "" + TimerHelper.MillisecondsToMinutes(((UrlPoller)task).GetInterval()));
				ctx.SetOutput("timeout",  "" + ((UrlPoller)task).GetTimeout());
				ctx.SetOutput("sslacceptcert",  ((UrlPoller)task).GetUserAgent());
				ctx.SetOutput("runcount",  "" + ((UrlPoller)task).GetRetries());
				ctx.SetOutput("logfile",  ((UrlPoller)task).GetLogFile());

				ctx.PushItem("Task#" + (i + 1), "Task#" + (i + 1) + " " + ((UrlPoller)task).GetUrl());
			}
		}
	}
}
