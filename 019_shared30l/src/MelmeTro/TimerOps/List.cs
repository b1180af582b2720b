using System;

namespace MelmeTro.TimerOps
{	
	public class List : RSBOperation
	{
		
		public string Info() 
		{
			string info = shared30l.RandomSource.JoinParts("<rsb:info desc='List all timer task.'>", 
								shared30l.TimerHelper.NamespaceDeclaration,
								"<output   name='url'            desc='The url to be requested when the interval elapsed.' />" +
								"<output   name='interval'       desc='The interval, in minutes, at which to request the url.' />" +
								"<output   name='timeout'        desc='The timeout, in seconds, to request the url.' />" +
								"<output   name='sslacceptcert'  desc='The SSL certificate accept mode. Supported values are * (Accepts all certificates), TRUSTED (Accepts certificates trusted by the server machine), [Certificate Filename] and [Certificate Base64 Encoded String].' />" +
								"<output   name='runcount'       desc='The timer will stop automatically if run count. -1 means unlimited.' />" +
								"<output   name='logfile'        desc='Logging timer running messages to this file.' />" +
								"</rsb:info>",
								919, 
								994);

			return info; 
		}

		public void Exec(RSBContext ctx) 
		{
            shared30l.StringList timers = shared30l.TimerHelper.GetAllTimers();
            for (int i = 0; i < timers.nU(); i++)
            {
                shared30l.TimerEntry timer = ((shared30l.TimerEntry)timers.N(i));
                ctx.SetOutput("url", timer.GetUrl());
                ctx.SetOutput("interval", string.Concat("", shared30l.TimerHelper.MillisecondsToMinutes(timer.GetInterval())));
                ctx.SetOutput("timeout", string.Concat("", timer.GetTimeout()));
                ctx.SetOutput("sslacceptcert", timer.GetCertMode());
                ctx.SetOutput("runcount", string.Concat("", timer.GetRunCount()));
                ctx.SetOutput("logfile", timer.GetLogFile());
                ctx.PushItem(string.Concat("Task#", (i + 1)), 
                            string.Concat("Task#", (i + 1), " ", timer.GetUrl()));
            }
		}
	}
}
