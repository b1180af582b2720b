namespace MelmeTro.TimerOps
{	
	public class Stop : RSBOperation
	{
		public string Info() 
		{
			string info = shared30l.RandomSource.JoinParts("<rsb:info desc='Stop a timer task.'>",
								shared30l.TimerHelper.NamespaceDeclaration,
								"<input   name='url'            required='true' desc='The url to be requested when the interval elapsed.' />" +
								"<output  name='result'         desc='True if stop timer successfully. Otherwise, false.' />" +
								"</rsb:info>",
								263, 
								370);

			return info; 
		}

		public void Exec(RSBContext ctx) 
		{
            string url = ctx.GetInput("url");
            bool result = false;
            try
            {
                shared30l.TimerHelper.RemoveTimer(url);

                result = true;
            }
            finally
            {
                ctx.SetOutput("result", shared30l.TimerHelper.BoolToString(result));
                ctx.PushItem("Stop Timer", 
                            shared30l.RandomSource.JoinParts("Stop gets ", url, ".", 398, 507));
            }
		}
	}
}
