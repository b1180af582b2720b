using MelmeTro;
using QuadeRix;

namespace MelmeTro.TimerOps
{
	public class Stop : RSBOperation
	{
		public string Info()
		{
			string info = "<rsb:info desc='Stop a timer task.'>" +
						"<ns prefix=timer name=http://www.melmetro.example/ns?TimerOps/v1/>" +
						"<input   name='url'            required='true' desc='The url to be requested when the interval elapsed.' />" +
						"<output  name='result'         desc='True if stop timer successfully. Otherwise, false.' />" +
						"</rsb:info>";

			return info;
		}

		public void Exec(RSBContext ctx)
		{
			var url = ctx.GetInput("url");
			bool result = false;
			try
			{
				TimerHelper.RemoveTimer((string)url);
				result = true;
			}
			finally
			{
				ctx.SetOutput("result", TimerHelper.BoolToText(result));
				ctx.PushItem("Stop Timer", "Stop gets " + (string)url + ".");
			}
		}
	}
}
