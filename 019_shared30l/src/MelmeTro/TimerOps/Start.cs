using System;

namespace MelmeTro.TimerOps
{	
	public class Start : RSBOperation
	{
		public string Info() 
		{
			string info = shared30l.RandomSource.JoinParts("<rsb:info desc='Start or update a timer task.'>",
								shared30l.TimerHelper.NamespaceDeclaration,
								"<input   name='url'            required='true' desc='The url to be requested when the interval elapsed.' />" +
								"<input   name='interval'       default='1'    desc='The interval, in minutes, at which to request the url. Default 1 minute.' />" +
								"<input   name='timeout'        default='60'    desc='The timeout, in seconds, to request the url.' />" +
								"<input   name='sslacceptcert'  default='*'     desc='The SSL certificate accept mode. Supported values are * (Accepts all certificates), TRUSTED (Accepts certificates trusted by the server machine), [Certificate Filename] and [Certificate Base64 Encoded String].' style='multiline' />" +
								"<input   name='runcount'       default='-1'    desc='The timer will stop automatically if run count. -1 means unlimited.' />" +
								"<input   name='logfile'                        desc='Logging timer running messages to this file.' />" +
								"<output  name='result'         desc='True if start timer successfully. Otherwise, false.' />" +
								"</rsb:info>",
								919, 
								994);

			return info; 
		}

		public void Exec(RSBContext ctx) 
		{
            string url = ctx.GetInput("url");
            bool result = false;
            string logfile = ctx.GetInput("logfile");

            try
            {
                int interval = shared30l.TimerHelper.MinutesToMilliseconds(shared30l.TimerHelper.ParseDoubleOrDefault(ctx.GetInput("interval"), 1.0));
                int timeout = shared30l.TimerHelper.ParseIntOrDefault(ctx.GetInput("timeout"), 60);
                string sslAcceptCert = shared30l.TimerHelper.DefaultIfEmpty(ctx.GetInput("sslacceptcert"), shared30l.TimerHelper.AcceptAllCerts);
                int runCount = shared30l.TimerHelper.ParseIntOrDefault(ctx.GetInput("runcount"), -1);

                shared30l.TimerHelper.SetTimerFull(url, interval, timeout, sslAcceptCert, runCount, logfile, ((shared30l.RssScriptContext)ctx).GetContext().cor.O, ((shared30l.RssScriptContext)ctx).GetContext().cor.U);

                result = true;
            }
            finally
            {
                ctx.SetOutput("result", shared30l.TimerHelper.BoolToString(result));
                ctx.PushItem("Start Timer", 
                        string.Concat("Gets ", url, " each ", 
                            shared30l.TimerHelper.ParseDoubleOrDefault(ctx.GetInput("interval"), 1.0), 
                            " minutes."));
            }
		}
	}
}
