/*
 * Passes every log call to the context's CacheManager.t with OutputOptions.U (empty when null), a
 * type and a message; LogError uses the type "error" and logs only an exception's Message.
 */
using System;
using MelmeTro;

namespace FormulaEngine
{
	internal sealed class LogServiceAdapter : RSBLogService
	{
		private FeedContext context = null;
		
		public LogServiceAdapter( FeedContext poEvent )
		{
			this.context = poEvent;
		}
		
		public void LogError( Exception oE )
		{
			Log("error", oE.Message);
		}

		public void LogError( String psMsg )
		{
			Log("error", psMsg);
		}

		public void Log( String psType, String psMsg )
		{
			this.context.CacheManager.t(this.context.OutputOptions.U == null ? "" : this.context.OutputOptions.U, psType, psMsg);
		}
	}
}
