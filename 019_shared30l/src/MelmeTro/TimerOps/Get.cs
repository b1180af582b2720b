using System;
using System.Threading;

namespace MelmeTro.TimerOps
{	
	public class Get : RSBOperation
	{
		
		public string Info() 
		{
			string info = shared30l.RandomSource.JoinParts("<rsb:info desc='Get a timer task by url.'>",
								shared30l.TimerHelper.NamespaceDeclaration,
								"<input    name='url'            desc='The url to be requested when the interval elapsed.' required='true' />" +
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
            string url = ctx.GetInput("url");

            if (!shared30l.TimerHelper.IsNullOrEmpty(url))
            {
                shared30l.TimerEntry timer = shared30l.TimerHelper.FindTimer(url);
                if( timer != null )
                {
                    ctx.SetOutput("url", timer.GetUrl());
                    ctx.SetOutput("interval", string.Concat("", shared30l.TimerHelper.MillisecondsToMinutes(timer.GetInterval())));
                    ctx.SetOutput("timeout", string.Concat("", timer.GetTimeout()));
                    ctx.SetOutput("sslacceptcert", timer.GetCertMode());
                    ctx.SetOutput("runcount", string.Concat("", timer.GetRunCount()));
                    ctx.SetOutput("logfile", timer.GetLogFile());


                    ctx.PushItem(shared30l.CryptoParameters.ConcatStrings("Timer ", timer.GetUrl(), 159, 128), 
                                string.Concat("Timer ", timer.GetUrl(), " found."));
                }
            }
		}
	}
}
